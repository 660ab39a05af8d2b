// Stand-in for the UI toolkit's handler interfaces; EventSystem.Click calls the pointer ones.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	/// <summary>
	/// Empty in this stub; the toolkit's declares OnBeginDrag, and the next three declare OnDrag,
	/// OnEndDrag and OnDrop.
	/// </summary>
	public interface IBeginDragHandler : IEventSystemHandler
	{
	}

	public interface IDragHandler : IEventSystemHandler
	{
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
	}

	public interface IDropHandler : IEventSystemHandler
	{
	}
}
