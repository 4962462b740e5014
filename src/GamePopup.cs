/*
 * Popup content: two messages, a badge, two button labels with their actions, and sharing caption
 * and text.
 */
using System;
using System.Xml.Serialization;
using NGraphics;

namespace CalteRo
{
	public class GamePopup
	{
		public string messageTop;
		public string messageBottom;
		public string badge;
		public string button1;
		public string button2;
		public Action action1;
		public Action action2;

		public bool isSharable;
		public string FBCaption;
		public string FBText;
	}
}
