/*
 * Shows one WorkerOverviewItem row per agent in AgentManager, clearing old rows first. Two passes
 * put idle agents before busy ones, and each pass keeps the manager's order.
 */
using UnityEngine;

public class WorkerOverviewPanel : MenuListPanel
{
    public override void Show()
    {
        if ( null != listItems )
        {
            ClearListItems();
        }

        base.Show();

        foreach ( ItemAgent agent in AgentManager.Instance.agents )
        {
            if ( agent.IsIdle() )
            {
                GetListItem().GetComponent<WorkerOverviewItem>().LoadAgent( agent );
            }
        }

        foreach ( ItemAgent agent in AgentManager.Instance.agents )
        {
            if ( !agent.IsIdle() )
            {
                GetListItem().GetComponent<WorkerOverviewItem>().LoadAgent( agent );
            }
        }
    }
}
