namespace InControl
{
	/// <summary>
	/// Why a binding source was rejected; None, which is 0, means accepted.
	/// </summary>
	public enum BindingSourceRejectionType
	{
		None,
		DuplicateBindingOnAction,
		DuplicateBindingOnActionSet
	}
}
