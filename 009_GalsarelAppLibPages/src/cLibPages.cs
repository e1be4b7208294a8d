/*
 * Declares an empty class, cLibPages, with only a parameterless constructor.
 */
using Galsarel.App.Common.Thermostat;

namespace Galsarel.App.LibPages
{
	public class cLibPages
	{
		public cLibPages()
		{
		}
	}
}
