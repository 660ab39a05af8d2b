/*
 * Holds a link from a parent entity to at most one child, calling onChildModified with true when a
 * child is set and false when it is dropped. Adding a different child first removes the current
 * one with notification, so listeners see the removal before the addition. Adding the child
 * already linked does nothing and sends no notification.
 */
using UnityEngine;

public class EntityLink<T, U> where T : WorldEntity where U : WorldEntity {

	public delegate void OnChildModified(U modifiedChild, bool nextState);

	public EntityLink(T parent)
	{
		this.parent = parent;
	}

	public T parent
	{
		get;
		private set;
	}

	public U child
	{
		get;
		private set;
	}

	public OnChildModified onChildModified;

	public bool IsLinked()
	{
		return null != child;
	}

	public void AddChild(U childToAdd)
	{
		if (null != child)
		{
			if (childToAdd == child)
			{
				return;
			}

			RemoveChild(child, true);
		}

		child = childToAdd;

		//notify
		if (onChildModified != null)
		{
			onChildModified(childToAdd, true);
		}
	}

	public void RemoveChild(U childToRemove, bool notifyChild)
	{
		if (childToRemove == child)
		{
			child = null;
			if (notifyChild && onChildModified != null)
			{
				onChildModified(childToRemove, false);
			}
		}
	}

	public void Clear(bool notifyChild)
	{
		U prevChild = child;
		child = null;
		if (notifyChild && null != prevChild && onChildModified != null)
		{
			onChildModified(prevChild, false);
		}
	}
}
