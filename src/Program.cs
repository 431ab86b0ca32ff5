/*
 * Runs a Transmit window as the main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace TransmitDoc
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new Transmit());
		}
	}
}
