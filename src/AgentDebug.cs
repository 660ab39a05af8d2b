/*
 * Floating debug label for an ItemConveyor. Each frame it writes the move state, path state and
 * move direction to one text mesh, and the first data log entry (or empty) to the other. It then
 * turns away from the game camera.
 */
using UnityEngine;

public class AgentDebug : MonoBehaviour
{
    public TextMesh textMesh;
    public TextMesh subMesh;
    public ItemConveyor conveyor;
    public void Load(ItemConveyor conveyorToLoad) {
        this.conveyor = conveyorToLoad;
    }

    public void Update() {
        textMesh.text = conveyor.moveState + "-" + conveyor.pathState + "("+conveyor.moveDir+")";

        if(conveyor.dataLog.dataLog.Count == 0 ) {
            subMesh.text = string.Empty;
        } else {
            subMesh.text = conveyor.dataLog.dataLog[0];
        }

        Vector3 faceDir = CameraManager.Instance.gameCamera.transform.position - this.transform.position;
        // Looking at a point on the far side from the camera keeps the text mesh readable from the
        // camera.
        this.transform.LookAt(this.transform.position - faceDir);
    }
}
