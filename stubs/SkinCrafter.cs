namespace DMSoft
{
	/// <summary>
	/// Stand-in for the commercial skinning library's SkinCrafter, which is not served. The
	/// client hands it to its controls and calls no member of it.
	/// </summary>
	public class SkinCrafter
	{
	}
}
