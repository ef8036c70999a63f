/// <summary>
/// Eight lowercase members, from all at 0 to look at 7; the trailing comma is allowed.
/// </summary>
public enum iTweenFSMType{
	all,
	move,
	rotate,
	scale,
	shake,
	position,
	value,
	look,
}
