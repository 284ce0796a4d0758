/// <summary>
/// UI hooks called when the element is shown and when it is hidden.
/// </summary>
internal interface ILazyLoadUI
{
	void OnAppearing();
	void OnDisappearing();
}
