/// <summary>
/// A row of the requests page: one friend's request, picked (IsChecked) to be accepted or ignored.
/// </summary>
public class FUIRequestEntry : FUIScrollListItem
{
	public bool IsChecked { get; set; }
}
