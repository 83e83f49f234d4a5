namespace InControl
{
	/// <summary>
	/// Value-range kinds; None is 0 and is the default.
	/// </summary>
	public enum InputRangeType
	{
		None,
		MinusOneToOne, // [-1.0...1.0]
		OneToMinusOne, // [1.0...-1.0]
		ZeroToOne, // [0.0...1.0]
		ZeroToMinusOne, // [0.0...-1.0]
		OneToZero, // [1.0...0.0]
		MinusOneToZero, // [-1.0...0.0]
		ZeroToNegativeInfinity, // [0.0...-Inf]
		ZeroToPositiveInfinity, // [0.0...Inf]
		/// <summary>
		/// Everything is the only named range without a bracketed interval.
		/// </summary>
		Everything
	}
}
