using System.Collections.Generic;

namespace SOSTAT.Services.Stammdaten
{
    /// <summary>
    /// In dieser Datei werden die Regeln für die BL spezifischen Mappings für die Stammdatensynchronisation definiert.
    /// </summary>
    internal interface IStammdatenSyncServiceMappingStrategy {
        /// <summary>
        /// Builds one or more SQL statements from a source item, so a single item may yield several
        /// statements.
        /// </summary>
        List<string> BuildInsertUpdateQuery(object itemSource);
    }
   
}
