namespace CalteRo
{
	/// <summary>The Ids of the rows of the earlier version's BattaParameterInt table.</summary>
	public enum ParameterEnum
	{
		Score,
		Level
	}
}
