using SOSTAT.Entities.SektionMutation;
using System.Collections.Generic;
using System.Data.Common;

namespace SOSTAT.Services.Interfaces
{
    /// <summary>
    /// Stores, copies and deletes the change records kept per dossier section.
    /// </summary>
    public interface ISektionMutationRepository
    {
        /// <summary>
        /// Die Sektionsmutationen speichern.
        /// </summary>
        bool SaveMutations(IEnumerable<SektionMutation> mutations);

        /// <summary>
        /// Alle Sektionsmutationen löschen.
        /// </summary>
        /// <param name="nYears"> alle Sektionsmutationen ältere als </param>
        bool DeleteAll(int nYears);

        /// <summary>
        /// Die letzte Sektionsmutation ermitteln.
        /// </summary>
        SektionMutation GetLastMutation(int nShDossierId, int nVersion,string sSectionName);

        /// <summary>
        /// Sektionsmutationen von SourceVersion nach TargetVersion kopieren.
        /// </summary>
        /// <param name="dbTransaction">Wird keine transaction angegeben wird mit einer lokalen DB Connection kopiert.</param>
        bool CopySektionMutations(int nShDossierId, int nSourceVersion, int nTargetVersion, DbTransaction dbTransaction);
    }
}
