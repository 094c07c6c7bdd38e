/*
 * Declares reads of additional fields: either all of them or only the Jura ones.
 */
using System.Collections.Generic;
using SOSTAT.Entities.Model;

namespace SOSTAT.Services.Interfaces
{
    public interface IZusatzfeldRepository
    {
        List<Zusatzfeld> GetAll();
        List<Zusatzfeld> GetAllJuraZusatzfelder();
    }
}
