/*
 * Declares one check of a user name and password pair, returning a bool.
 */
using Concevis.Data.Common;
using SOSTAT.Entities.Model;

namespace SOSTAT.Services.Interfaces
{
    public interface IUserProvider
    {
         bool CheckBenutzer(string sUser, string sPassword);
    }
}
