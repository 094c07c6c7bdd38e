/*
 * Builds two parallel lists of labelled display strings for an applicant and can write selected
 * UPI values back into the dossier. One list comes from the dossier's Antragsteller and Adresse
 * data, the other from a UPI person record. The constructor fills both lists in the same fixed
 * field order, and names for gender and countries are looked up with the given language id, the
 * dossier year and the object factory. ApplyValues then walks every field, and SetValue compares
 * the two entries at one position and copies the UPI value into the dossier where they differ. The
 * UPI list is filled only for an accepted record with ValuesStoredUnderAhvvn set, and ApplyValues
 * checks the same condition before reading it.
 */
using Concevis.Data.Common;
using Concevis.Windows.Forms;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Core;
using System;
using System.Windows.Forms;
using UPIQuery;

namespace SOSTAT.Services.UPI
{
    /// <summary>
    /// Beschreibt alle Felder, welche für einen Antragsteller angezeigt werden müssen
    /// und vergleicht die gefundenen Werte mit denen aus SOSTAT.
    /// </summary>
    public class UPIToSostatAntragsteller : UPIToSostatValueComparer
    {
        /// <summary>
        /// UPI result for the applicant. Its Accepted flag and ValuesStoredUnderAhvvn decide
        /// whether the UPI list is filled, and SetValue reads the raw sex, nationality and
        /// place-of-birth data from it rather than the display text.
        /// </summary>
        private IUPIPerson m_upiPerson = null;
        /// <summary>
        /// Dossier whose Antragsteller and Adresse parts are read for the SOSTAT list and
        /// overwritten by SetValue; its Jahr is the year passed to every country lookup.
        /// </summary>
        private ShDossierEx m_shDossier = null;
        private CDbValueInt32 m_dbSpracheId = null;
        /// <summary>
        /// Kept for the country lookups that SetValue performs after construction.
        /// </summary>
        private CDbObjectFactory m_dbObjectFactory = null;

        public UPIToSostatAntragsteller(ShDossierEx shDossierEx, IUPIPerson upiPerson, CDbValueInt32 dbSpracheId, CDbObjectFactory dbObjectFactory)
        {
            m_shDossier = shDossierEx;
            m_upiPerson = upiPerson;
            m_dbSpracheId = dbSpracheId;
            m_dbObjectFactory = dbObjectFactory;

            // SetValue reads entries back by position through the INDEX_ constants, so inserting
            // or reordering a line here shifts every later field and must be matched in the UPI
            // list below.
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_VERSICHERTENNUMMER + ": " + m_shDossier.Antragsteller.Versichertennummer);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_NACHNAME + ": " + m_shDossier.Adresse.Nachname);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_VORNAME + ": " + m_shDossier.Adresse.Vorname);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_FRUEHERER_NAME + ": " + m_shDossier.Adresse.FruehererName);
            // Id fields without a value still add an entry, for example a missing GeschlechtId
            // gives the label, ": " and nothing else, so the list always holds nine entries.
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_GESCHLECHT + ": " +
                                            (m_shDossier.Antragsteller.GeschlechtId.HasValue ? Repository.BoStammdaten.GetGeschlechtBez(m_shDossier.Antragsteller.GeschlechtId, dbSpracheId, dbObjectFactory) : string.Empty));
            // ToShortDateString formats the date in the current culture, and SetValue compares it
            // as text against the UPI date.
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_DAT_GEBURT + ": " + (m_shDossier.Antragsteller.DatGeburt.HasValue ? m_shDossier.Antragsteller.DatGeburt.Value.ToShortDateString() : string.Empty));
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_NATIONALITAET + ": " + (m_shDossier.Antragsteller.NationalitaetLandId.HasValue ?
                                          Repository.BoStammdaten.GetLandBezeichnung(m_shDossier.Antragsteller.NationalitaetLandId.Value, dbSpracheId.Value, shDossierEx.Jahr, dbObjectFactory) : string.Empty));
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_GEBURTSORT + ": " + m_shDossier.Antragsteller.Geburtsort);
            m_listDisplayFieldsSostat.Add(Properties.Resources.IDS_GEBURTSLAND + ": " + (m_shDossier.Antragsteller.GeburtsortLandId.HasValue ?
                                          Repository.BoStammdaten.GetLandBezeichnung(m_shDossier.Antragsteller.GeburtsortLandId.Value, dbSpracheId.Value, shDossierEx.Jahr, dbObjectFactory) : string.Empty));

            // A refused record leaves the UPI list empty. ApplyValues repeats this check so that
            // SetValue never indexes into the empty list.
            if (m_upiPerson.Accepted == true)
            {
                // An accepted record without stored values also leaves the UPI list empty.
                if (m_upiPerson.ValuesStoredUnderAhvvn != null)
                {
                    // The number shown is latestAhvvn, not a field of ValuesStoredUnderAhvvn, so
                    // SetValue writes that latest number into the dossier when it differs.
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_VERSICHERTENNUMMER + ": " + m_upiPerson.latestAhvvn.ToString());
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_NACHNAME + ": " + m_upiPerson.ValuesStoredUnderAhvvn.person.officialName);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_VORNAME + ": " + m_upiPerson.ValuesStoredUnderAhvvn.person.firstNames);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_FRUEHERER_NAME + ": " + m_upiPerson.ValuesStoredUnderAhvvn.person.originalName);

                    // UPIHelper turns gender, nationality and birth place into display text with
                    // the same language id and dossier year used for the SOSTAT side above.
                    string sGeschlecht = UPIHelper.ExtractGeschlecht(dbObjectFactory, dbSpracheId, m_upiPerson.ValuesStoredUnderAhvvn.person.sex);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_GESCHLECHT + ": " + sGeschlecht);

                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_DAT_GEBURT + ": " + UPIHelper.ExtractGeburtsDatum(m_upiPerson.ValuesStoredUnderAhvvn.person.dateOfBirth));

                    string sNationality = UPIHelper.ExtractCountry(dbObjectFactory, dbSpracheId.Value, m_upiPerson.ValuesStoredUnderAhvvn.person.nationality, shDossierEx.Jahr);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_NATIONALITAET + ": " + sNationality);

                    string sGeburtsland;
                    // ExtractGeburtsort returns the place and passes the birth country back
                    // through the out parameter, so both entries come from one call on
                    // placeOfBirth.Item.
                    string sGeburtsort = UPIHelper.ExtractGeburtsort(m_upiPerson.ValuesStoredUnderAhvvn.placeOfBirth.Item, dbObjectFactory, dbSpracheId.Value, shDossierEx.Jahr, out sGeburtsland);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_GEBURTSORT + ": " + sGeburtsort);
                    m_listDisplayFieldsUPI.Add(Properties.Resources.IDS_GEBURTSLAND + ": " + sGeburtsland);
                }
            }
            else
            {
                // Shows the refusal reason with the product name as caption; the object is still
                // built, with only the SOSTAT list filled.
                MessageBox.Show(m_upiPerson.RefusedReason, System.Windows.Forms.Application.ProductName);
            }
        }

        /// <summary>
        /// Der Methode werden alle selektierten Felder abgearbeitet.
        /// </summary>
        public override void ApplyValues()
        {
            // This is the same condition as in the constructor, and only under it does the UPI
            // list hold the nine entries that SetValue indexes. Each field is handled on its own,
            // in list order.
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
            // Both sides go through PrepareCompareString with the field's label, so the comparison
            // and the value written are both taken from the stored display entries.
            string sValueSostat = PrepareCompareString(sAttribute, m_listDisplayFieldsSostat[index]);
            string sValueUpi = PrepareCompareString(sAttribute, m_listDisplayFieldsUPI[index]);

            // The dossier changes only when the values differ and the UPI side is not empty, so a
            // missing UPI value never clears existing SOSTAT data.
            if (sValueSostat != sValueUpi && sValueUpi.Length > 0)
            {
                switch (index)
                {
                    case INDEX_VERS_NR:
                        m_shDossier.Antragsteller.Versichertennummer = sValueUpi;
                        break;
                    case INDEX_NACHNAME:
                        m_shDossier.Adresse.Nachname = sValueUpi;
                        break;
                    case INDEX_VORNAME:
                        m_shDossier.Adresse.Vorname = sValueUpi;
                        break;
                    case INDEX_FRUEHERER_NAME:
                        m_shDossier.Adresse.FruehererName = sValueUpi;
                        break;
                    case INDEX_GESCHLECHT:
                        // Gender, nationality and birth country are stored as ids, so they are set
                        // from the raw UPI data through the mapper or helper, not from the
                        // displayed names.
                        m_shDossier.Antragsteller.GeschlechtId =
                            m_upiMapper.GetGeschlechtId(m_upiPerson.ValuesStoredUnderAhvvn.person.sex.ToString());
                        break;
                    case INDEX_DAT_GEBURT:
                        // The UPI date text is parsed back with DateTime.Parse under the current
                        // culture; empty text is already excluded by the length check above.
                        m_shDossier.Antragsteller.DatGeburt = DateTime.Parse(sValueUpi);
                        break;
                    case INDEX_NATIONALITAET:
                        // countryId is held as a string on the UPI record and is parsed with
                        // int.Parse before GetLandId maps it for the dossier year.
                        m_shDossier.Antragsteller.NationalitaetLandId = m_upiMapper.GetLandId(int.Parse(m_upiPerson.ValuesStoredUnderAhvvn.person.nationality.countryId),
                                                                                              m_shDossier.Jahr, m_dbObjectFactory);
                        break;
                    case INDEX_GEBURTSORT:
                        m_shDossier.Antragsteller.Geburtsort = sValueUpi;
                        break;
                    case INDEX_GEBURTSLAND:
                        // The birth-country id is derived again from placeOfBirth.Item with the
                        // dossier year, not from the displayed country name.
                        m_shDossier.Antragsteller.GeburtsortLandId = UPIHelper.ExtractGeburtsLandId(m_upiPerson.ValuesStoredUnderAhvvn.placeOfBirth.Item,
                                                                                                    m_shDossier.Jahr, m_dbObjectFactory);
                        break;
                }
            }
        }
    }
}
