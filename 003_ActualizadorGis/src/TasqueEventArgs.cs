/*
 * Event arguments and a delegate type that carry one ITasque to the handlers of tasque events.
 */
using System;

namespace ActualizadorGis
{
	public delegate void TasqueEventHandler(object sender, TasqueEventArgs e);

	public class TasqueEventArgs : EventArgs
	{
		private ITasque _tasque;

		public TasqueEventArgs(ITasque tasque)
		{
			_tasque = tasque;
		}

		public ITasque Tasque
		{
			get { return _tasque; }
		}
	}
}
