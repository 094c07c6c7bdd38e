using System;

namespace SOSTAT.Services
{
	/// <summary>
	/// Event arguments of the ShDossierEx change events.
	/// </summary>
	public class AntragstellerChangedEventArgs : EventArgs
	{
	}

	public class HhPersonChangedEventArgs : EventArgs
	{
	}

	public class UePersonChangedEventArgs : EventArgs
	{
	}

	public class ShAuszahlungMonatChangedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Carries the new total income amount.
	/// </summary>
	public class TotalEinkommenChangedEventArgs : EventArgs
	{
		public TotalEinkommenChangedEventArgs(double total)
		{
			Total = total;
		}

		public double Total { get; private set; }
	}
}
