/*
 * Compares a household person's personal data with a UPI person record and copies differing UPI
 * values into the HhPerson. The constructor builds one labelled display list from the HhPerson
 * and, for an accepted record with stored values, a second list from the UPI data, both in the
 * same field order. ApplyValues calls SetValue once per field, and SetValue compares the two
 * entries at the same position before writing. The survey year is nullable, and it is passed to
 * the country lookups and checked before any country id is written.
 */
using Concevis.Data.Common;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Core;
using System;
using System.Windows.Forms;
using UPIQuery;

namespace SOSTAT.Services.UPI
{
    /// <summary>
    /// Beschreibt alle Felder, welche für eine Person eines Haushalts angezeigt werden müssen
    /// und vergleicht die gefundenen Werte mit denen aus SOSTAT.
    /// </summary>
    public class UPIToSostatHhPerson : UPIToSostatValueComparer
    {
        /// <summary>
        /// UPI result whose Accepted flag and ValuesStoredUnderAhvvn control both the filling of
        /// the UPI list and ApplyValues, and whose raw sex, nationality and place of birth SetValue
        /// reads.
        /// </summary>
        private IUPIPerson m_upiPerson = null;
        /// <summary>
        /// Household person read for the SOSTAT list and changed in place by SetValue.
        /// </summary>
        private HhPerson m_hhPerson = null;
        private CDbValueInt32 m_dbSpracheId = null;
        private CDbObjectFactory m_dbObjectFactory = null;
        /// <summary>
        /// Survey year for the country lookups. It may be null, in which case SetValue leaves both
        /// country ids unchanged.
        /// </summary>
        private int? m_nErhebungsjahr;

        public UPIToSostatHhPerson (HhPerson hhPerson, IUPIPerson upiPerson, CDbValueInt32 dbSpracheId, int? nErhebungsjahr, CDbObjectFactory dbObjectFactory)
        {
            m_hhPerson = hhPerson;
            m_upiPerson = upiPerson;
            m_dbSpracheId = dbSpracheId;
            m_dbObjectFactory = dbObjectFactory;
            m_nErhebungsjahr = nErhebungsjahr;

            // Entries are added in the order that the INDEX_ constants address in SetValue; both
            // lists must keep that order and hold nine entries each.
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_VERSICHERTENNUMMER + ": " + hhPerson.Versichertennummer);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_NACHNAME + ": " + hhPerson.Nachname);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_VORNAME + ": " + hhPerson.Vorname);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_FRUEHERER_NAME + ": " + hhPerson.FruehererName);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_GESCHLECHT + ": " +
                                            (hhPerson.GeschlechtId.HasValue ? Repository.BoStammdaten.GetGeschlechtBez(hhPerson.GeschlechtId, dbSpracheId, dbObjectFactory) : string.Empty));
            // Missing values still add a labelled entry with empty text, so positions stay
            // aligned; the date uses the current culture's short format.
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_DAT_GEBURT + ": " + (hhPerson.DatGeburt.HasValue ? hhPerson.DatGeburt.Value.ToShortDateString() : string.Empty));
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_NATIONALITAET + ": " + (hhPerson.NationalitaetLandId.HasValue ?
                                          Repository.BoStammdaten.GetLandBezeichnung(hhPerson.NationalitaetLandId.Value, dbSpracheId.Value, nErhebungsjahr, dbObjectFactory) : string.Empty));
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_GEBURTSORT + ": " + hhPerson.Geburtsort);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_GEBURTSLAND + ": " + (hhPerson.GeburtsortLandId.HasValue ?
                                          Repository.BoStammdaten.GetLandBezeichnung(hhPerson.GeburtsortLandId.Value, dbSpracheId.Value, nErhebungsjahr, dbObjectFactory) : string.Empty));

            // When the record is refused or has no stored values, the UPI list stays empty and
            // ApplyValues does nothing.
            if (m_upiPerson.Accepted == true)
            {
                if (m_upiPerson.ValuesStoredUnderAhvvn != null)
                {
                    // The number displayed and later written is latestAhvvn rather than a value
                    // from ValuesStoredUnderAhvvn.
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_VERSICHERTENNUMMER + ": " + m_upiPerson.latestAhvvn.ToString());
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_NACHNAME + ": " + m_upiPerson.ValuesStoredUnderAhvvn.person.officialName);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_VORNAME + ": " + m_upiPerson.ValuesStoredUnderAhvvn.person.firstNames);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_FRUEHERER_NAME + ": " + m_upiPerson.ValuesStoredUnderAhvvn.person.originalName);

                    // UPIHelper resolves the UPI sex value to a gender name in the given language,
                    // to match the SOSTAT entry above.
                    string sGeschlecht = UPIHelper.ExtractGeschlecht(dbObjectFactory, dbSpracheId, m_upiPerson.ValuesStoredUnderAhvvn.person.sex);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_GESCHLECHT + ": " + sGeschlecht);

                    DateTime geburtsdatum;
                    // The birth date object is turned into text and parsed with TryParse. If
                    // parsing fails, the entry holds only the label, and SetValue then skips the
                    // date because the UPI value is empty.
                    if (DateTime.TryParse(m_upiPerson.ValuesStoredUnderAhvvn.person.dateOfBirth.Item.ToString(), out geburtsdatum))
                        m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_DAT_GEBURT + ": " + geburtsdatum.ToShortDateString());
                    else
                        m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_DAT_GEBURT + ": " + string.Empty);

                    // Nationality is named for the survey year, the same year used for the SOSTAT
                    // side.
                    string sNationality = UPIHelper.ExtractCountry(dbObjectFactory, dbSpracheId.Value, m_upiPerson.ValuesStoredUnderAhvvn.person.nationality, nErhebungsjahr);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_NATIONALITAET + ": " + sNationality);

                    string sGeburtsland;
                    // One call yields the birth place and, through the out parameter, the birth
                    // country, both taken from placeOfBirth.Item.
                    string sGeburtsort = UPIHelper.ExtractGeburtsort(m_upiPerson.ValuesStoredUnderAhvvn.placeOfBirth.Item, dbObjectFactory, dbSpracheId.Value,nErhebungsjahr , out sGeburtsland);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_GEBURTSORT + ": " + sGeburtsort);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_GEBURTSLAND + ": " + sGeburtsland);
                }
            }
            else
            {
                // Only the refusal reason is shown, with the product name as caption; construction
                // completes with an empty UPI list.
                MessageBox.Show(m_upiPerson.RefusedReason, System.Windows.Forms.Application.ProductName);
            }
        }

        /// <summary>
        /// Der Methode werden alle selektierten Felder abgearbeitet.
        /// </summary>
        public override void ApplyValues()
        {
            // Repeats the constructor's condition, since SetValue indexes the UPI list and would
            // fail on the empty list left for a refused record.
            if (m_upiPerson.Accepted == true && m_upiPerson.ValuesStoredUnderAhvvn != null)
            {
                SetValue(Properties.Resources.IDS_VERSICHERTENNUMMER, INDEX_VERS_NR);
                SetValue(Properties.Resources.IDS_NACHNAME, INDEX_NACHNAME);
                SetValue(Properties.Resources.IDS_VORNAME, INDEX_VORNAME);
                SetValue(Properties.Resources.IDS_FRUEHERER_NAME, INDEX_FRUEHERER_NAME);
                SetValue(Properties.Resources.IDS_GESCHLECHT, INDEX_GESCHLECHT);
                SetValue(Properties.Resources.IDS_DAT_GEBURT, INDEX_DAT_GEBURT);
                SetValue(Properties.Resources.IDS_NATIONALITAET, INDEX_NATIONALITAET);
                SetValue(Properties.Resources.IDS_GEBURTSORT, INDEX_GEBURTSORT);
                SetValue(Properties.Resources.IDS_GEBURTSLAND, INDEX_GEBURTSLAND);
            }
        }

        /// <summary>
        /// Der Methode wird der showed Attributname uns die "Indexnummer" übergeben.
        /// Die Methode setzt den DB-Wert entsprechend der ShowedValues der UPI.
        /// </summary>
        private void SetValue(string sAttribute, Int32 index)
        {
            // Both values are derived from the display entries through PrepareCompareString with
            // the field label, so compare and write use the same text.
            string sValueSostat = PrepareCompareString(sAttribute, m_listDisplayFieldsSostat[index]);
            string sValueUpi = PrepareCompareString(sAttribute, m_listDisplayFieldsUPI[index]);

            // A value is written only when the two differ and the UPI text is not empty, so
            // missing UPI data never blanks a household field.
            if (sValueSostat != sValueUpi && sValueUpi.Length > 0)
            {
                switch (index)
                {
                    case INDEX_VERS_NR:
                        m_hhPerson.Versichertennummer = sValueUpi;
                        break;
                    case INDEX_NACHNAME:
                        m_hhPerson.Nachname = sValueUpi;
                        break;
                    case INDEX_VORNAME:
                        m_hhPerson.Vorname = sValueUpi;
                        break;
                    case INDEX_FRUEHERER_NAME:
                        m_hhPerson.FruehererName = sValueUpi;
                        break;
                    case INDEX_GESCHLECHT:
                        // The gender id comes from the raw UPI sex value through the mapper, not
                        // from the displayed name.
                        m_hhPerson.GeschlechtId =
                            m_upiMapper.GetGeschlechtId(m_upiPerson.ValuesStoredUnderAhvvn.person.sex.ToString());
                        break;
                    case INDEX_DAT_GEBURT:
                        // Parsed from the displayed text, which the constructor produced with
                        // ToShortDateString, so the same culture governs both steps.
                        m_hhPerson.DatGeburt = DateTime.Parse(sValueUpi);
                        break;
                    case INDEX_NATIONALITAET:
                        {
                            // Without a survey year the nationality is not mapped and the existing
                            // id stays. Otherwise countryId is parsed with int.Parse and passed to
                            // GetLandId.
                            if (m_nErhebungsjahr.HasValue)
                                m_hhPerson.NationalitaetLandId = m_upiMapper.GetLandId(int.Parse(m_upiPerson.ValuesStoredUnderAhvvn.person.nationality.countryId),
                                                                                              m_nErhebungsjahr, m_dbObjectFactory);
                        }
                        break;
                    case INDEX_GEBURTSORT:
                        m_hhPerson.Geburtsort = sValueUpi;
                        break;
                    case INDEX_GEBURTSLAND:
                        {
                            // As with nationality, the birth-country id is set only when a survey
                            // year exists, and it is derived from placeOfBirth.Item rather than
                            // the displayed name.
                            if (m_nErhebungsjahr.HasValue)
                                m_hhPerson.GeburtsortLandId = UPIHelper.ExtractGeburtsLandId(m_upiPerson.ValuesStoredUnderAhvvn.placeOfBirth.Item,
                                                                                                    m_nErhebungsjahr, m_dbObjectFactory);
                        }
                        break;
                }
            }
        }
    }
}
