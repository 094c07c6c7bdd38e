/*
 * Compares a business-unit person's data with a UPI person record and writes differing UPI values
 * back into the UePersonEx. The constructor builds a SOSTAT display list and, for an accepted
 * record with stored values, a UPI display list, both in the same field order. ApplyValues hands
 * each field to SetValue, which compares the entries at the same position. Unlike the other
 * persons, the birth date is held as a day-month string plus a separate year, so it is joined for
 * display and split again when written. Country lookups use a nullable survey year, and country
 * ids are written only when the year has a value.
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
    /// Beschreibt alle Felder, welche für eine Person einer Unternehmeinheit angezeigt
    /// werden müssen und vergleicht die gefundenen Werte mit denen aus SOSTAT.
    /// </summary>
    public class UPIToSostatUePerson : UPIToSostatValueComparer
    {
        /// <summary>
        /// UPI result that gates both the UPI list and ApplyValues through Accepted and
        /// ValuesStoredUnderAhvvn, and supplies the raw data that SetValue maps to ids.
        /// </summary>
        private IUPIPerson m_upiPerson = null;
        /// <summary>
        /// Person whose fields are shown on the SOSTAT side and overwritten by SetValue, including
        /// the split Tagmonat and Geburtsjahr.
        /// </summary>
        private UePersonEx m_uePersonEx = null;
        private CDbValueInt32 m_dbSpracheId = null;
        private CDbObjectFactory m_dbObjectFactory = null;
        /// <summary>
        /// Survey year for the country lookups. When null, SetValue leaves nationality and birth
        /// country unchanged.
        /// </summary>
        private int? m_nErhebungsjahr;

        public UPIToSostatUePerson(UePersonEx uePersonEx, IUPIPerson infoPerson, CDbValueInt32 dbSpracheId, int? nErhebungsjahr, CDbObjectFactory dbObjectFactory)
        {
            m_uePersonEx = uePersonEx;
            m_upiPerson = infoPerson;
            m_dbSpracheId = dbSpracheId;
            m_dbObjectFactory = dbObjectFactory;
            m_nErhebungsjahr = nErhebungsjahr;

            // Entries are added in the order that the INDEX_ constants address in SetValue, so
            // each list must keep this order and its nine entries.
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_VERSICHERTENNUMMER + ": " + m_uePersonEx.Versichertennummer);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_NACHNAME + ": " + m_uePersonEx.Nachname);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_VORNAME + ": " + m_uePersonEx.Vorname);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_FRUEHERER_NAME + ": " + m_uePersonEx.FruehererName);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_GESCHLECHT + ": " + (m_uePersonEx.GeschlechtId.HasValue ? Repository.BoStammdaten.GetGeschlechtBez(m_uePersonEx.GeschlechtId, dbSpracheId, dbObjectFactory) : string.Empty));

            // Joins Tagmonat and Geburtsjahr into one date text. For example, "05.03" and 1980
            // give "05.03.1980", a null Tagmonat with 1980 gives "1980", "05.03" without a year
            // stays "05.03", and with both missing the text is empty.
            string sDatGeburt = m_uePersonEx.Tagmonat;
            // The dot is appended only when Tagmonat exists, so a bare year is shown as "1980" and
            // not ".1980".
            if (sDatGeburt != null)
                sDatGeburt += m_uePersonEx.Geburtsjahr.HasValue ? "." : string.Empty;
            sDatGeburt += m_uePersonEx.Geburtsjahr.HasValue ? m_uePersonEx.Geburtsjahr.ToString() : string.Empty;

            // SetValue compares this joined text against the UPI short date as plain text, so the
            // two count as equal only when they render identically.
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_DAT_GEBURT + ": " + sDatGeburt);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_NATIONALITAET + ": " + (m_uePersonEx.NationalitaetLandId.HasValue ?
                                          Repository.BoStammdaten.GetLandBezeichnung(m_uePersonEx.NationalitaetLandId.Value, dbSpracheId.Value, m_nErhebungsjahr, dbObjectFactory) : string.Empty));
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_GEBURTSORT + ": " + m_uePersonEx.Geburtsort);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_GEBURTSLAND + ": " + (m_uePersonEx.GeburtsortLandId.HasValue ?
                                          Repository.BoStammdaten.GetLandBezeichnung(m_uePersonEx.GeburtsortLandId.Value, dbSpracheId.Value, m_nErhebungsjahr, dbObjectFactory) : string.Empty));

            // A refused record, or one without stored values, leaves the UPI list empty, and
            // ApplyValues then does nothing.
            if (m_upiPerson.Accepted == true)
            {
                if (m_upiPerson.ValuesStoredUnderAhvvn != null)
                {
                    // The number shown, and written when it differs, is latestAhvvn.
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_VERSICHERTENNUMMER + ": " + m_upiPerson.latestAhvvn.ToString());
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_NACHNAME + ": " + m_upiPerson.ValuesStoredUnderAhvvn.person.officialName);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_VORNAME + ": " + m_upiPerson.ValuesStoredUnderAhvvn.person.firstNames);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_FRUEHERER_NAME + ": " + m_upiPerson.ValuesStoredUnderAhvvn.person.originalName);

                    // UPIHelper turns the UPI sex value into a gender name in the given language
                    // to match the SOSTAT entry.
                    string sGeschlecht = UPIHelper.ExtractGeschlecht(dbObjectFactory, dbSpracheId, m_upiPerson.ValuesStoredUnderAhvvn.person.sex);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_GESCHLECHT + ": " + sGeschlecht);

                    DateTime geburtsdatum;
                    // The UPI birth date is parsed from its text form with TryParse. On failure,
                    // only the label is stored, and SetValue then skips the date as an empty
                    // value.
                    if (DateTime.TryParse(m_upiPerson.ValuesStoredUnderAhvvn.person.dateOfBirth.Item.ToString(), out geburtsdatum))
                        m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_DAT_GEBURT + ": " + geburtsdatum.ToShortDateString());
                    else
                        m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_DAT_GEBURT + ": " + string.Empty);

                    // Nationality is named for the survey year, as on the SOSTAT side.
                    string sNationality = UPIHelper.ExtractCountry(dbObjectFactory, dbSpracheId.Value, m_upiPerson.ValuesStoredUnderAhvvn.person.nationality, m_nErhebungsjahr);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_NATIONALITAET + ": " + sNationality);

                    string sGeburtsland;
                    // A single call on placeOfBirth.Item returns the birth place and, through the
                    // out parameter, the birth country.
                    string sGeburtsort = UPIHelper.ExtractGeburtsort(m_upiPerson.ValuesStoredUnderAhvvn.placeOfBirth.Item, dbObjectFactory, dbSpracheId.Value, m_nErhebungsjahr, out sGeburtsland);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_GEBURTSORT + ": " + sGeburtsort);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_GEBURTSLAND + ": " + sGeburtsland);
                }
            }
            else
            {
                // Shows the refusal reason with the product name as caption and leaves the UPI
                // list empty.
                MessageBox.Show(m_upiPerson.RefusedReason, System.Windows.Forms.Application.ProductName);
            }
        }

        /// <summary>
        /// Der Methode werden alle selektierten Felder abgearbeitet.
        /// </summary>
        public override void ApplyValues()
        {
            // Same gate as in the constructor; SetValue indexes the UPI list and needs its nine
            // entries.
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
            // Both sides pass through PrepareCompareString with the field label, so the compare
            // and the value written come from the display entries.
            string sValueSostat = PrepareCompareString(sAttribute, m_listDisplayFieldsSostat[index]);
            string sValueUpi = PrepareCompareString(sAttribute, m_listDisplayFieldsUPI[index]);

            // Writes only when the values differ and the UPI text is not empty, so absent UPI data
            // never clears a stored field.
            if (sValueSostat != sValueUpi && (sValueUpi.Length > 0))
            {
                switch (index)
                {
                    case INDEX_VERS_NR:
                        m_uePersonEx.Versichertennummer = sValueUpi;
                        break;
                    case INDEX_NACHNAME:
                        m_uePersonEx.Nachname = sValueUpi;
                        break;
                    case INDEX_VORNAME:
                        m_uePersonEx.Vorname = sValueUpi;
                        break;
                    case INDEX_FRUEHERER_NAME:
                        m_uePersonEx.FruehererName = sValueUpi;
                        break;
                    case INDEX_GESCHLECHT:
                        // The gender id is mapped from the raw UPI sex value, not from the
                        // displayed name.
                        m_uePersonEx.GeschlechtId =
                            m_upiMapper.GetGeschlechtId(m_upiPerson.ValuesStoredUnderAhvvn.person.sex.ToString());
                        break;
                    case INDEX_DAT_GEBURT:
                        DateTime datum;
                        // bError1 and bError2 hold whether the text parsed as a date or as a plain
                        // integer year.
                        bool bError1 = DateTime.TryParse(sValueUpi, out datum);
                        int jahr;
                        bool bError2 = int.TryParse(sValueUpi, out jahr);

                        // A full date is split into both fields. For example, 5 March 1980 gives
                        // Geburtsjahr 1980 and Tagmonat "05.03", using two-digit day and month
                        // with a dot, the form the constructor joins again.
                        if (bError1)
                        {
                            m_uePersonEx.Geburtsjahr = datum.Year;
                            m_uePersonEx.Tagmonat = datum.Day.ToString("D2") + "." + datum.Month.ToString("D2");
                        }
                        else if (bError2)
                        {
                            // Text that is only a year sets Geburtsjahr and leaves Tagmonat as it
                            // was; text matching neither form changes nothing.
                            m_uePersonEx.Geburtsjahr = Convert.ToInt32(sValueUpi);
                        }

                        break;
                    case INDEX_NATIONALITAET:
                        {
                            // Without a survey year the nationality stays as it is. Otherwise
                            // countryId is parsed with int.Parse and mapped by GetLandId for that
                            // year.
                            if (m_nErhebungsjahr.HasValue)
                                m_uePersonEx.NationalitaetLandId = m_upiMapper.GetLandId(int.Parse(m_upiPerson.ValuesStoredUnderAhvvn.person.nationality.countryId),
                                                                                                m_nErhebungsjahr, m_dbObjectFactory);
                        }
                        break;
                    case INDEX_GEBURTSORT:
                        m_uePersonEx.Geburtsort = sValueUpi;
                        break;
                    case INDEX_GEBURTSLAND:
                        {
                            // The birth-country id is set only with a survey year and is derived
                            // again from placeOfBirth.Item, not from the displayed country name.
                            if (m_nErhebungsjahr.HasValue)
                                m_uePersonEx.GeburtsortLandId = UPIHelper.ExtractGeburtsLandId(m_upiPerson.ValuesStoredUnderAhvvn.placeOfBirth.Item,
                                                                                                    m_nErhebungsjahr, m_dbObjectFactory);
                        }
                        break;
                }
            }
        }
    }
}
