/*
 * Draws many copies of one mesh with a single indirect GPU call, keeping instances in dense slots
 * 0 to numInstances - 1. Each slot's position, or position plus rotation, lives in a CPU array
 * mirrored element by element into a compute buffer. AddInstanceData appends, UpdateInstance
 * overwrites a slot, and RemoveInstance fills the hole with the last slot; each marks the data
 * stale. Draw then calls UpdateBuffers, which binds the buffer and writes the instance count into
 * the indirect args.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Log = UnityEngine.Debug;

public class MeshInstancer {

    public Mesh instanceMesh;
    private Material instanceMaterial;
    public int subMeshIndex;
    public bool useRandomRotation;

    /// <summary>
    /// Indirect draw arguments in Unity's five-uint layout: index count, instance count, start
    /// index, base vertex, start instance. args[1] is refreshed in UpdateBuffers and args[4] stays
    /// 0.
    /// </summary>
    private uint[] args = new uint[5];
    private ComputeBuffer positionBuffer;
    private ComputeBuffer argsBuffer;

    /// <summary>
    /// Maps each occupied slot to the handle stored there, so RemoveInstance can find whichever
    /// handle sits in the last slot.
    /// </summary>
    private Dictionary<int, InstanceHandle> instanceHandles;

    /// <summary>
    /// This is a Vector4[] when useRotationBuffer is set and a Vector3[] otherwise, and every cast
    /// below depends on that. Its length always matches positionBuffer's element count.
    /// </summary>
    private Array workingArray;
    public int numInstances;

    private Vector3 boundsCenter;
    private Vector3 boundsSize;

    public static int DefaultArraySize = 1000;
    public static int ArraySizeInterval = 1000;

    /// <summary>
    /// Element strides in bytes: 12 for Vector3 data, 16 for Vector4 data.
    /// </summary>
    public static int ComputeBufferStride3 = 3 * sizeof(float);
    public static int ComputeBufferStride4 = 4 * sizeof(float);

    private float defaultWindAmount;
    private bool isMaterialBufferStale;
    private bool useRotationBuffer;
    private MaterialPropertyBlock positionPropertyBlock;

    private int positionBufferPropertyIndex = -1;

    /// <summary>
    /// The rotation method picks which material prefab to copy. Both Specified methods carry
    /// Vector4 position-plus-rotation data; the others carry plain Vector3 positions.
    /// </summary>
    public MeshInstancer(Mesh meshToDraw, Texture2D meshTexture, InstanceRotationMethod rotationMethod) {
        instanceMesh = meshToDraw;
        if (rotationMethod == InstanceRotationMethod.SpecifiedWind) {
            instanceMaterial = new Material(MaterialManager.Instance.instancedResourceMaterialPrefab);
        }
        else if (rotationMethod == InstanceRotationMethod.Specified) {
            instanceMaterial = new Material(MaterialManager.Instance.instancedDirectionalMaterialPrefab);
        }
        else if (rotationMethod == InstanceRotationMethod.RandomWind) {
            instanceMaterial = new Material(MaterialManager.Instance.instancedDetailMaterialPrefab);
        }
        else {
            instanceMaterial = new Material(MaterialManager.Instance.instancedMaterialPrefab);
        }
        instanceMaterial.mainTexture = meshTexture;

        argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
        numInstances = 0;
        instanceHandles = new Dictionary<int, InstanceHandle>();
        positionPropertyBlock = new MaterialPropertyBlock();
        positionBufferPropertyIndex = Shader.PropertyToID("positionBuffer");

        // Setup the args buffer.
        if (instanceMesh != null) {
            // Keeps subMeshIndex inside the submesh range before reading that submesh's index
            // count, start and base vertex.
            subMeshIndex = Mathf.Clamp(subMeshIndex, 0, instanceMesh.subMeshCount - 1);

            args[0] = (uint)instanceMesh.GetIndexCount(subMeshIndex);
            args[1] = (uint)numInstances;
            args[2] = (uint)instanceMesh.GetIndexStart(subMeshIndex);
            args[3] = (uint)instanceMesh.GetBaseVertex(subMeshIndex);
        }
        else {
            args[0] = args[1] = args[2] = args[3] = 0;
        }

        if (rotationMethod == InstanceRotationMethod.Specified || rotationMethod == InstanceRotationMethod.SpecifiedWind) {
            useRotationBuffer = true;
            workingArray = new Vector4[DefaultArraySize];
            positionBuffer = new ComputeBuffer(DefaultArraySize, ComputeBufferStride4);
        }
        else {
            // Setup other buffers.
            workingArray = new Vector3[DefaultArraySize];
            positionBuffer = new ComputeBuffer(DefaultArraySize, ComputeBufferStride3);
        }
    }

    public void SetWindMultiplier(float multiplier) {
        // Scales the wind saved by ApplyDefPropertiesToMaterial; before that call the base is 0.
        instanceMaterial.SetFloat("_Wind", defaultWindAmount * multiplier);
    }

    public void ApplyDefPropertiesToMaterial(ScriptableMeshDef def) {
        defaultWindAmount = def.wind;
        instanceMaterial.SetFloat("_Metallic", def.metallic);
        instanceMaterial.SetFloat("_Glossiness", def.smoothness);
        instanceMaterial.SetFloat("_Wind", defaultWindAmount * Preferences.windMultiplier);
    }

    /// <summary>
    /// Appends at slot numInstances - 1 and returns that slot. RemoveInstance later reads the
    /// handle's detailIndex or instanceIndex as this slot.
    /// </summary>
    public int AddInstanceData(InstanceHandle handle, bool isDetail) {
        numInstances++;
        int modIndex = numInstances - 1;

        bool recreateArgsBuffer = false;

        // Grows one step before the array is full. With length 1000, the add that makes
        // numInstances 1000 (slot 999) reallocates both the array and the buffer to 2000.
        if (numInstances >= workingArray.Length) {
            int newLength = numInstances + ArraySizeInterval;
            if (positionBuffer != null) {
                // A ComputeBuffer has a fixed size, so the old one is released and replaced rather
                // than resized.
                positionBuffer.Dispose();
                positionBuffer = null;
            }
            recreateArgsBuffer = true;

            if (useRotationBuffer) {
                Vector4[] powerArray = new Vector4[newLength];
                workingArray.CopyTo(powerArray, 0);
                workingArray = powerArray;
                positionBuffer = new ComputeBuffer(newLength, ComputeBufferStride4);
            }
            else {
                Vector3[] powerArray = new Vector3[newLength];
                workingArray.CopyTo(powerArray, 0);
                workingArray = powerArray;
                positionBuffer = new ComputeBuffer(newLength, ComputeBufferStride3);
            }
        }

        if (useRotationBuffer) {
            ((Vector4[])workingArray)[modIndex] = handle.positionAndRotationData;
        }
        else {
            ((Vector3[])workingArray)[modIndex] = handle.positionData;
        }

        // A freshly created buffer holds nothing, so after growth the whole live range is
        // uploaded; otherwise only the new slot is written.
        if (recreateArgsBuffer) {
            positionBuffer.SetData(workingArray, 0, 0, numInstances);
        }
        else {
            positionBuffer.SetData(workingArray, modIndex, modIndex, 1);
        }

        instanceHandles[modIndex] = handle;

        // Records on the handle which group now owns it, detail or render.
        if (isDetail) {
            handle.detailInstanceGroup = this;
        }
        else {
            handle.renderInstanceGroup = this;
        }

        isMaterialBufferStale = true;

        return modIndex;
    }

    /// <summary>
    /// handleIndex must be a live slot from AddInstanceData; only that one element is re-uploaded.
    /// </summary>
    public void UpdateInstance(InstanceHandle updatedHandle, int handleIndex) {

        int modIndex = handleIndex;
        if (useRotationBuffer) {
            ((Vector4[])workingArray)[modIndex] = updatedHandle.positionAndRotationData;
        }
        else {
            ((Vector3[])workingArray)[modIndex] = updatedHandle.positionData;
        }
        positionBuffer.SetData(workingArray, modIndex, modIndex, 1);
        isMaterialBufferStale = true;
    }

    /// <summary>
    /// Swap-removes so the live range stays dense. For example, with 5 instances, removing slot 1
    /// drops the count to 4 and moves the handle under key 4 into slot 1, updating its index. The
    /// old key 4 entry stays until the next add overwrites it.
    /// </summary>
    public void RemoveInstance(InstanceHandle removedHandle, bool isDetail) {

        numInstances--;

        int swappedIndex = isDetail ? removedHandle.detailIndex : removedHandle.instanceIndex;

        if (swappedIndex == numInstances) {
            // we're removing the last one so skip swap step
            isMaterialBufferStale = true;
            return;
        }

        InstanceHandle lastHandle;
        if (instanceHandles.TryGetValue(numInstances, out lastHandle)) {
            if (isDetail) {
                lastHandle.detailIndex = swappedIndex;
                instanceHandles[lastHandle.detailIndex] = lastHandle;
                if (useRotationBuffer) {
                    ((Vector4[])workingArray)[lastHandle.detailIndex] = lastHandle.positionAndRotationData;
                }
                else {
                    ((Vector3[])workingArray)[lastHandle.detailIndex] = lastHandle.positionData;
                }
                positionBuffer.SetData(workingArray, lastHandle.detailIndex, lastHandle.detailIndex, 1);
            }
            else {
                lastHandle.instanceIndex = swappedIndex;
                instanceHandles[lastHandle.instanceIndex] = lastHandle;
                if (useRotationBuffer) {
                    ((Vector4[])workingArray)[lastHandle.instanceIndex] = lastHandle.positionAndRotationData;
                }
                else {
                    ((Vector3[])workingArray)[lastHandle.instanceIndex] = lastHandle.positionData;
                }
                positionBuffer.SetData(workingArray, lastHandle.instanceIndex, lastHandle.instanceIndex, 1);
            }
            isMaterialBufferStale = true;
        }
        else {
            Debug.LogError("Unable to find last instance handle? numInstances " + numInstances);
        }
    }

    /// <summary>
    /// Skips drawing when empty. The fixed 10000-unit box at the origin serves as the culling
    /// bounds for all instances.
    /// </summary>
    public void Draw() {
        if (numInstances > 0) {
            if (isMaterialBufferStale) {
                UpdateBuffers();
            }
            Graphics.DrawMeshInstancedIndirect(instanceMesh, subMeshIndex, instanceMaterial, new Bounds(Vector3.zero, new Vector3(10000.0f, 10000.0f, 10000.0f)), argsBuffer,
                0, positionPropertyBlock, RenderManager.Instance.shadowMode);
        }
    }

    /// <summary>
    /// Rebinds positionBuffer on every refresh, since growth replaces the buffer object, and writes
    /// the current count into the args buffer.
    /// </summary>
    public void UpdateBuffers()
    {
        positionPropertyBlock.SetBuffer(positionBufferPropertyIndex, positionBuffer);
        args[1] = (uint)numInstances;
        if (argsBuffer == null)
        {
            Debug.Log("null args buffer");
        }
        argsBuffer.SetData(args);
        isMaterialBufferStale = false;
    }

    /// <summary>
    /// Zeroes the count and pushes it to the args buffer; the arrays and buffers keep their
    /// capacity.
    /// </summary>
    public void Reset() {
        numInstances = 0;
        UpdateBuffers();
        instanceHandles.Clear();
    }

    /// <summary>
    /// Releases both GPU buffers and destroys the material copy made in the constructor.
    /// </summary>
    public void Dispose() {
        if (positionBuffer != null) {
            positionBuffer.Release();
        }
        positionBuffer = null;
        if (argsBuffer != null) {
            argsBuffer.Release();
        }
        argsBuffer = null;
        if (null != instanceMaterial) {
            UnityEngine.Object.Destroy(instanceMaterial);
        }

        instanceMaterial = null;
    }

    /// <summary>
    /// Reports the texture name, the count, the highest instanceIndex among stored handles and the
    /// number of map entries.
    /// </summary>
    public override string ToString() {
        int lastIndex = 0;
        foreach (KeyValuePair<int, InstanceHandle> kvp in instanceHandles) {
            if (kvp.Value.instanceIndex > lastIndex) {
                lastIndex = kvp.Value.instanceIndex;
            }
        }
        return instanceMaterial.mainTexture.name + ": numInstances " + numInstances + " last " + lastIndex + " count " + instanceHandles.Count;
    }
}
