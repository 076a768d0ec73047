/// <summary>
/// What a player carries; None is the empty hand that CarriedItemType reports and that CarryItem
/// takes to drop the copy.
/// </summary>
public enum ItemType
{
	None,
	Torch
}
