namespace CalteRo
{
	/// <summary>Font Awesome glyph codes.</summary>
	public enum FontAwesomeIcon
	{
		FacebookSquare = 0xf082
	}
}
