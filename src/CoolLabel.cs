/*
 * A Label subclass that adds no behavior of its own here.
 */
using Xamarin.Forms;



namespace CalteRo
{
	public class CoolLabel:Label
	{
		public CoolLabel ()
		{
		}

	}
}
