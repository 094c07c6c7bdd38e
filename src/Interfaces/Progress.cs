/*
 * Declares two callbacks, each receiving the progress reached as an int.
 */
namespace SOSTAT.Services.Interfaces
{
    public delegate void Progress(int progressComplete);
    public delegate void TransferProgress(int progressComplete);
}
