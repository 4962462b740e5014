// Stand-in for XPlay, the sound device: prints the file that it plays.
using System;

namespace XPlay
{
	public static class XPlaySound
	{
		public static void PlaySnd(string path, bool force = false)
		{
			Console.WriteLine("Sound: playing " + path);
		}
	}
}
