/// <summary>
/// A button of a modal message: its label and either the menu function it runs or the delegate
/// it calls; with neither, the button just closes the message.
/// </summary>
public class ButtonFunction
{
	public string label;

	public MenuFunction linkedFunction;

	public InteractiveMenuElement.InteractiveMenuDelegate onSelectedDelegate;

	public ButtonFunction(string label, MenuFunction linkedFunction)
	{
		this.label = label;
		this.linkedFunction = linkedFunction;
	}

	public ButtonFunction(string label, InteractiveMenuElement.InteractiveMenuDelegate onSelectedDelegate)
	{
		this.label = label;
		this.linkedFunction = MenuFunction.None;
		this.onSelectedDelegate = onSelectedDelegate;
	}
}
