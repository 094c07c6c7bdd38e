/*
 * Decides which Leistungsart values may have records in a given table. The constructor fills one
 * dictionary, keyed by each entity's StaticTableName, with the private allowed-lists, and
 * IsAllowedInContext looks up a table there and checks an id against it. Several tables share the
 * same array instance. A null id counts as allowed; an unregistered table name is traced and
 * yields false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Concevis.Diagnostics;

using SOSTAT.Entities.Model;

namespace SOSTAT.Services.Repository
{
    public class TableToLeistungsart
    {
        /// <summary>
        /// Filled only in the constructor; Dictionary.Add throws if two entity types report the
        /// same StaticTableName, so such a clash makes construction fail.
        /// </summary>
        private Dictionary<string, eLeistungsart[]> m_dicLeistungsartToTable = new Dictionary<string, eLeistungsart[]>();

        /// <summary>
        /// Used for both ShWbslEinkommen and ShMerkmal.
        /// </summary>
        private eLeistungsart[] aAllowedListShWbslEinkommen = new eLeistungsart[] { eLeistungsart.ElternMutterschaftsbeihilfen, eLeistungsart.Alimentenbevorschussung,
                                                             eLeistungsart.ZusatzleistungenZurAltersrenteImKantonZürich, eLeistungsart.ZusatzleistungenZurInvalidenrenteImKantonZürich,
                                                             eLeistungsart.ZusatzleistungenZurHinterlassenenrenteImKantonZürich,
                                                             eLeistungsart.KantonaleBeihilfenZurAltersrente, eLeistungsart.KantonaleBeihilfenZurInvalidenrente,
                                                             eLeistungsart.KantonaleBeihilfenZurHinterlassenenrente};

        /// <summary>
        /// General list, registered for most tables.
        /// </summary>
        private eLeistungsart[] aAllowedList = new eLeistungsart[] {
            eLeistungsart.RegulärerFallOhneZielvereinbarung, eLeistungsart.RegulärerFallMitZielvereinbarung,
            eLeistungsart.EinmaligeZahlungMitBudget, eLeistungsart.EinmaligeZahlungOhneBudget, eLeistungsart.BevorschussungALV,
            eLeistungsart.Beratungsfall, eLeistungsart.WirtschaftlicheSozialhilfeAnFlüchtlinge, eLeistungsart.WirtschaftlicheSozialhilfeAnAsylsuchende};

        /// <summary>
        /// Same as aAllowedList plus ElternMutterschaftsbeihilfen and the three KantonaleBeihilfen
        /// values; the Zusatzleistungen values and Alimentenbevorschussung are not in it.
        /// </summary>
        private eLeistungsart[] aAllowedListShAuszahlungMonat = new eLeistungsart[] {
            eLeistungsart.RegulärerFallOhneZielvereinbarung, eLeistungsart.RegulärerFallMitZielvereinbarung,
            eLeistungsart.EinmaligeZahlungMitBudget, eLeistungsart.EinmaligeZahlungOhneBudget, eLeistungsart.BevorschussungALV,
            eLeistungsart.Beratungsfall,eLeistungsart.ElternMutterschaftsbeihilfen,
            eLeistungsart.KantonaleBeihilfenZurAltersrente, eLeistungsart.KantonaleBeihilfenZurInvalidenrente, eLeistungsart.KantonaleBeihilfenZurHinterlassenenrente,
            eLeistungsart.WirtschaftlicheSozialhilfeAnFlüchtlinge, eLeistungsart.WirtschaftlicheSozialhilfeAnAsylsuchende};

        private eLeistungsart[] aAllowedListAlbv = new eLeistungsart[] { eLeistungsart.Alimentenbevorschussung };

        /// <summary>
        /// Same as aAllowedList plus ElternMutterschaftsbeihilfen and Alimentenbevorschussung.
        /// </summary>
        private eLeistungsart[] aAllowedListErwerbsit = new eLeistungsart[] {
            eLeistungsart.RegulärerFallOhneZielvereinbarung, eLeistungsart.RegulärerFallMitZielvereinbarung,
            eLeistungsart.EinmaligeZahlungMitBudget, eLeistungsart.EinmaligeZahlungOhneBudget, eLeistungsart.BevorschussungALV,
            eLeistungsart.Beratungsfall, eLeistungsart.ElternMutterschaftsbeihilfen, eLeistungsart.Alimentenbevorschussung,
            eLeistungsart.WirtschaftlicheSozialhilfeAnFlüchtlinge, eLeistungsart.WirtschaftlicheSozialhilfeAnAsylsuchende};

        private eLeistungsart[] aAllowedListShDossierZusatzfeld = new eLeistungsart[] {
            eLeistungsart.ZusatzleistungenZurAltersrenteImKantonZürich,
            eLeistungsart.ZusatzleistungenZurInvalidenrenteImKantonZürich,
            eLeistungsart.ZusatzleistungenZurHinterlassenenrenteImKantonZürich};

        /// <summary>
        /// Field initializers run before this body, so every array is already set when added. The
        /// dictionary holds references to the arrays, so changing one array changes the rule for
        /// every table registered with it.
        /// </summary>
        public TableToLeistungsart()
        {
            this.m_dicLeistungsartToTable.Add(ShWbslEinkommen.StaticTableName, aAllowedListShWbslEinkommen);
            this.m_dicLeistungsartToTable.Add(ShMassnahme.StaticTableName, aAllowedList);
            this.m_dicLeistungsartToTable.Add(AntragstellerEinkommen.StaticTableName, aAllowedList);
            this.m_dicLeistungsartToTable.Add(UePersonEinkommen.StaticTableName, aAllowedList);
            this.m_dicLeistungsartToTable.Add(ShZusatzeinkommen.StaticTableName, aAllowedList);
            this.m_dicLeistungsartToTable.Add(ShAusgabe.StaticTableName, aAllowedList);
            this.m_dicLeistungsartToTable.Add(ShBedarf.StaticTableName, aAllowedList);
            this.m_dicLeistungsartToTable.Add(ShAuszahlungMonat.StaticTableName, aAllowedListShAuszahlungMonat);
            this.m_dicLeistungsartToTable.Add(AntragstellerAlbv.StaticTableName, aAllowedListAlbv);
            this.m_dicLeistungsartToTable.Add(UePersonAlbv.StaticTableName, aAllowedListAlbv);
            this.m_dicLeistungsartToTable.Add(HhPerson.StaticTableName, aAllowedList);
            this.m_dicLeistungsartToTable.Add(AntragstellerErwerbsit.StaticTableName, aAllowedListErwerbsit);
            this.m_dicLeistungsartToTable.Add(UePersonErwerbsit.StaticTableName, aAllowedListErwerbsit);
            this.m_dicLeistungsartToTable.Add(ShMerkmal.StaticTableName, aAllowedListShWbslEinkommen);
            this.m_dicLeistungsartToTable.Add(AntragstellerBedarf.StaticTableName, aAllowedList);
            this.m_dicLeistungsartToTable.Add(AntragstellerBedarfJura.StaticTableName, aAllowedList);
            this.m_dicLeistungsartToTable.Add(UePersonBedarf.StaticTableName, aAllowedList);
            this.m_dicLeistungsartToTable.Add(UePersonBedarfJura.StaticTableName, aAllowedList);
            this.m_dicLeistungsartToTable.Add(ShDossierZusatzfeld.StaticTableName, aAllowedListShDossierZusatzfeld);
        }


        /// <summary>
        /// Returns true when the id is null or its enum value is in the list registered for
        /// sTableContext, otherwise false.
        /// </summary>
        public bool IsAllowedInContext(string sTableContext, int? sh_leistungsart_id)
        {
            bool bAllowed = false;

            // No Leistungsart means no restriction applies.
            if (sh_leistungsart_id == null)
            {
                bAllowed = true;
            }
            else
            {
                try
                {
                    // The indexer throws KeyNotFoundException for an unregistered table name and
                    // ArgumentNullException for a null name; both land in the catch below and
                    // leave the result false.
                    eLeistungsart[] aAllowed = this.m_dicLeistungsartToTable[sTableContext];
                    if (aAllowed != null)
                    {
                        // The int is cast to the enum without validation; a number with no list
                        // entry is simply not found. Example: the Alimentenbevorschussung id gives
                        // true for AntragstellerAlbv's table but false for ShMassnahme's, whose
                        // list lacks it.
                        bAllowed = aAllowed.Contains((eLeistungsart)sh_leistungsart_id.Value);
                    }
                }
                catch (Exception e)
                {
                    // The failure is only traced, not rethrown, so callers see it as "not
                    // allowed".
                    CTrace.TraceException(e.StackTrace, e.Message, string.Empty);
                }
            }

            return bAllowed;
        }
    }
}
