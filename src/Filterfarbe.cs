namespace SOSTAT.Services
{
	/// <summary>A filter colour of a field variable (str_filterfarbe); BoFilter keeps them in Variable.FilterValues.</summary>
	public class Filterfarbe
	{
	}
}
