using Mivoza;

public partial class TShirtMachine
{
	/// <summary>
	/// Opens the custom colour picker over the drawing, leaving draw mode as it is.
	/// </summary>
	void ChooseColourDrawMode()
	{
		colourPickerContainer.Activate();
	}
}
