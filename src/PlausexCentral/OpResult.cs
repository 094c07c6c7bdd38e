/*
 * Carries an operation's result code, message id and error text.
 */
namespace SOSTAT.Services.PlausexCentral
{
	public class OpResult
	{
		public eResult Result { get; set; }
		public string MessageId { get; set; }
		public string ErrorMessage { get; set; }
	}
}
