/*
 * Keeps a parent's list of distinct child entities and reports each addition (true) or removal
 * (false) through onChildModified. TryAddChild runs childValidators first. It passes no candidate
 * to the validators, and with several validators attached only the last one's result counts.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityLinkSet<T, U> where T : WorldEntity where U : WorldEntity {
	public delegate bool ChildValidators();
	public delegate void OnChildModified(U modifiedChild, bool nextState);

	private T parent;
	public readonly List<U> childEntities;
	public OnChildModified onChildModified;
	public ChildValidators childValidators;

	public EntityLinkSet(T parent)
	{
		this.parent = parent;
		childEntities = new List<U>(1);
	}


    public void TryAddChild(U linkToTry)
    {
        if (childValidators != null && !childValidators())
        {
            return;
        }

        AddChild(linkToTry);
    }

	public void AddChild(U linkToAdd, bool notify = true)
	{
		// Contains guards against duplicates, so adding an existing child changes nothing and
		// sends no notification.
		if (!childEntities.Contains(linkToAdd))
		{
			childEntities.Add(linkToAdd);

            if (notify && onChildModified != null)
			    onChildModified(linkToAdd, true);
		}
	}

	public void RemoveChild(U linkToRemove, bool notifyChild)
	{
		if (childEntities.Contains(linkToRemove))
		{
			childEntities.Remove(linkToRemove);
			if (notifyChild && onChildModified != null)
			{
				onChildModified(linkToRemove, false);
			}
		}
	}

	public void Clear(bool notify)
	{
		// Every child is notified when the notify flag is set.
		foreach (U link in childEntities)
		{
			if (notify && onChildModified != null)
				onChildModified(link, false);
		}

		// Listeners are called before the list is emptied, so they still find every child in
		// childEntities.
		childEntities.Clear();
	}

}
