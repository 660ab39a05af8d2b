/// <summary>
/// Menu classifications, from background overlay to permanent exclusive modal; None is zero.
/// </summary>
public enum MenuClassification
{
	None,
	BackgroundOverlay,
	ModalOverlay,
	ModalExclusiveDismissable,
	ModalExclusivePermanent
}
