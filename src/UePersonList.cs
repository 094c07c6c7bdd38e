/*
 * Holds the persons of one dossier version in memory and runs their round trip to the database.
 * Load reads them by dossier and version and prepares each person's dependent entities;
 * AddUePerson appends one and raises the caller's event; Save calls Delete on every person and
 * then writes the remaining ones back under fresh sequential ids within the caller's transaction.
 * Every member works on the one list field, which Init clears and Load replaces when rows are
 * found. The other members total income and need amounts across persons, or rewrite or null single
 * fields on each person.
 */
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using SOSTAT.Entities.Model;
using SOSTAT.Services.Repository;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
namespace SOSTAT.Services
{
    public class UePersonList : IEnumerable<UePersonEx>
    {
        /// <summary>
        /// Returns a new array copied from the list in its current order, so resizing the array
        /// does not change the list.
        /// </summary>
        public UePerson[] UePersonAlbv
        {
            get
            {
                UePerson[] uePersonAlbv = m_uePersonenEx.ToArray();

                return uePersonAlbv;
            }
        }

        #region IEnumerable
        /// <summary>
        /// Passed to the constructor of each person AddUePerson creates, and copied onto each
        /// person Load reads.
        /// </summary>
        private bool m_bIsJuraVersion;
        public UePersonList(bool bIsJuraVersion = false)
        {
            m_bIsJuraVersion = bIsJuraVersion;
        }

        /// <summary>
        /// When false, both income totals return 0 without looking at any person.
        /// </summary>
        public bool WeitereUEEinkommen { get; set; }

        List<UePersonEx> m_uePersonenEx = new List<UePersonEx>();

        #region IEnumerable<UePersonEx> Member

        public IEnumerator<UePersonEx> GetEnumerator()
        {
            return m_uePersonenEx.GetEnumerator();
        }

        #endregion IEnumerable<UePersonEx> Member

        #region IEnumerable Member

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => m_uePersonenEx.Count;

        public UePersonEx this[int n] => m_uePersonenEx[n];
        #endregion IEnumerable Member
        #endregion

        #region Init + Load + Insert + Save
        internal void SetNew()
        {
            foreach (UePersonEx uePerson in m_uePersonenEx)
            {
                uePerson.SetNew();
            }
        }

        /// <summary>
        /// Always returns true; it only empties the list.
        /// </summary>
        internal bool Init(CDbObjectFactory dbObjectFactory)
        {
            var bOK = true;

            m_uePersonenEx.Clear();
            return bOK;
        }

        /// <summary>
        /// When no person ids exist for the dossier and version, the list is not replaced and keeps
        /// its current entries, which still go through the setup below.
        /// </summary>
        internal bool Load(CDbObjectFactory dbObjectFactory, int shDossierId, int version, int? shLeistungsartId)
        {
            var bOK = true;

            var uePersonenIds = BoUePerson.GetUePersonenIds(shDossierId, version, dbObjectFactory);

            if (uePersonenIds.Count > 0)
            {
                m_uePersonenEx = dbObjectFactory.ReadTypedEntityList<UePersonEx>(BoUePerson.GetSQLStatementAllUePersonen(shDossierId, version, uePersonenIds));
            }

            // Select is lazy, so the trailing ToList is what runs this per-person setup; dropping
            // it leaves every person uninitialised.
            m_uePersonenEx.Select((UePersonEx ue) =>
            {
                ue.IsJuraVersion = m_bIsJuraVersion;
                ue.ShLeistungsartId = shLeistungsartId;
                ue.InitDependentEntities();
                ue.LoadDependentEntities();

                return ue;
            }).ToList();


            return bOK;
        }

        /// <summary>
        /// Only stamps the dossier id and version on each person; nothing is written here.
        /// </summary>
        internal void Insert(int shDossierId, int version)
        {
            foreach (UePersonEx uePerson in m_uePersonenEx)
            {
                uePerson.ShDossierId = shDossierId;
                uePerson.Version = version;
            }
        }

        /// <summary>
        /// Works in two passes: the first calls Delete on each person and marks it new, stopping
        /// with false at the first failed Delete; the second saves the persons that are new and not
        /// flagged Deleted.
        /// </summary>
        internal bool Save(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction, int? shLeistungsartId)
        {
            bool bOK = true;
            // Ids restart at 1 on every save and follow list order; with three persons where the
            // middle one is still flagged Deleted, the first gets 1 and the third gets 2.
            int nId = 1;

            foreach (UePersonEx uePerson in m_uePersonenEx)
            {
                bOK = uePerson.Delete(dbObjectFactory, dbTransaction);

                if (bOK == false)
                {
                    return false;
                }

                uePerson.SetNew();
            }

            // ToList takes a snapshot of the filtered persons before any of them is saved.
            foreach (UePersonEx uePerson in m_uePersonenEx.Where(p => p.IsNew && p.Deleted == false).ToList())
            {
                uePerson.SetUePersonId(nId);
                nId++;

                uePerson.ShLeistungsartId = shLeistungsartId;

                // A failed save does not stop the loop; later persons are still saved, but false is
                // returned if any save failed.
                bool bSaved = uePerson.Save(dbObjectFactory, dbTransaction, false);

                if (bSaved == true)
                {
                    // Dependent entities are inserted only for persons whose own row was saved.
                    uePerson.InsertDependentEntities(dbTransaction);
                }
                else
                {
                    bOK = false;
                }
            }
            return bOK;
        }

        internal void ChangeVersion(int nVersion)
        {
            foreach (UePersonEx uePerson in m_uePersonenEx)
            {
                uePerson.ChangeVersion(nVersion);
            }
        }
        #endregion Init + Load + Insert + Save

        /// <summary>
        /// The new person is returned even when InitDependentEntities fails, but it is then neither
        /// added to the list nor announced through the event.
        /// </summary>
        internal UePersonEx AddUePerson(CDbObjectFactory dbObjectFactory, bool bIsNew, int? shDossierId, int version, ShDossierEx.EventDelegate onUePersonAdded, bool bIsJuraVersion = false)
        {
            UePersonEx uePerson = null;
            GetActiveEntities(m_uePersonenEx);

            uePerson = new UePersonEx(m_bIsJuraVersion);
            // The list's flag is passed to the constructor, but this assignment then replaces it
            // with the argument, which defaults to false.
            uePerson.IsJuraVersion = bIsJuraVersion;

            if (bIsNew == false)
            {
                // For an existing dossier shDossierId must have a value, or reading Value throws.
                uePerson.ShDossierId = shDossierId.Value;
                uePerson.Version = version;
            }

            // The count includes persons flagged Deleted; with two persons already in the list the
            // new one gets id 3.
            uePerson.UePersonId = m_uePersonenEx.Count + 1;
            uePerson.DbRow.DbObjectFactory = dbObjectFactory;
            if (uePerson.InitDependentEntities())
            {
                m_uePersonenEx.Add(uePerson);
                onUePersonAdded(EventArgs.Empty);
            }
            return uePerson;
        }

        /// <summary>
        /// Per person only the first matching main income counts; a person with 1000 and then 500
        /// marked InAbklaerung adds 1000, and a person with no match adds the default entry's 0.
        /// </summary>
        internal double GetErwerbseinkommenBetrag()
        {
            double dRet = 0.0;

            UePersonEinkommen defaultUePersonEinkommen = new UePersonEinkommen();
            defaultUePersonEinkommen.Betrag = 0.0;


            if (WeitereUEEinkommen != true)
            {
                return dRet;
            }

            foreach (UePersonEx uePerson in m_uePersonenEx)
            {
                if (uePerson.Deleted)
                {
                    continue;
                }

                dRet += uePerson.UePersonEinkommen.Where((e) =>
                {
                    // A null Betrag fails the greater-than test, so Value below is never read from
                    // a null entry.
                    return e.EinkommensartId == (int)COD_EINKOMMENSART.HAUPTEINKOMMEN && e.Betrag > 0.0 && e.InAbklaerung == 1;
                }).DefaultIfEmpty(defaultUePersonEinkommen).First().Betrag.Value;
            }

            return dRet;
        }

        /// <summary>
        /// Unlike the main income, every matching entry is summed; a person with additional incomes
        /// of 200 and 300 adds 500.
        /// </summary>
        internal double GetZusatzEinkommenBetrag()
        {
            double dRet = 0.0;

            UePersonEinkommen defaultUePersonEinkommen = new UePersonEinkommen();
            defaultUePersonEinkommen.Betrag = 0.0;
            if (WeitereUEEinkommen != true)
            {
                return dRet;
            }

            foreach (UePersonEx uePerson in m_uePersonenEx)
            {
                if (uePerson.Deleted)
                {
                    continue;
                }

                dRet += uePerson.UePersonEinkommen.Where((e) =>
                {
                    // Matches any income type whose id is above the main-income code, so the
                    // ordering of the code values decides what counts as additional income.
                    return e.EinkommensartId > (int)COD_EINKOMMENSART.HAUPTEINKOMMEN && e.Betrag > 0.0 && e.InAbklaerung == 1;
                }).DefaultIfEmpty(defaultUePersonEinkommen).Sum(s => s.Betrag).Value;
            }

            return dRet;
        }

        /// <summary>
        /// Sums the existential-need amounts of all persons in the list; Sum over nullable doubles
        /// returns 0 for an empty set, so Value does not throw.
        /// </summary>
        internal double GetEFB()
        {
            double dRet = 0.0;

            foreach (UePersonEx uePerson in m_uePersonenEx)
            {
                dRet += uePerson.UePersonBedarf.Where((e) =>
                {
                    return e.BedarfsartId == (int)COD_BEDARFSART.EXISTENZBEDARF && e.Betrag > 0.0;
                }).Sum(b => b.Betrag).Value;
            }

            return dRet;
        }

        /// <summary>
        /// Same summing as GetEFB, but over each person's Jura need list and the rent need type.
        /// </summary>
        internal double GetMIZ_SSR()
        {
            double dRet = 0.0;

                foreach (var uePerson in m_uePersonenEx)
                {
                    dRet += uePerson.UePersonBedarfJura.Where((e) =>
                    {
                        return e.BedarfsartId == (int)COD_BEDARFSART.MIETZINS && e.Betrag > 0.0;
                    }).Sum(b => b.Betrag).Value;
                }

            return dRet;
        }

        /// <summary>
        /// Sums the Jura need entries of the IZU type across all persons.
        /// </summary>
        internal double GetIZU_SSR()
        {
            double dRet = 0.0;

            foreach (var uePerson in m_uePersonenEx)
            {
                dRet += uePerson.UePersonBedarfJura.Where((e) =>
                {
                    return e.BedarfsartId == (int)COD_BEDARFSART.IZU && e.Betrag > 0.0;
                }).Sum(b => b.Betrag).Value;
            }

            return dRet;
        }

        /// <summary>
        /// Jura counterpart of GetEFB, reading UePersonBedarfJura instead of UePersonBedarf.
        /// </summary>
        internal double GetEFB_SSR()
        {
            double dRet = 0.0;

            foreach (var uePerson in m_uePersonenEx)
            {
                dRet += uePerson.UePersonBedarfJura.Where((e) =>
                {
                    return e.BedarfsartId == (int)COD_BEDARFSART.EXISTENZBEDARF && e.Betrag > 0.0;
                }).Sum(b => b.Betrag).Value;
            }

            return dRet;
        }

        /// <summary>
        /// Counts the entities whose Deleted flag is false.
        /// </summary>
        private int GetActiveEntities(IEnumerable<CEntityBase> entities)
        {
            int iActive = 0;
            foreach (CEntityBase entity in entities)
            {
                if (entity.Deleted == false)
                {
                    iActive++;
                }
            }
            return iActive;
        }

        /// <summary>
        /// Replaces every employment-situation id found in oldErwerbsitIds with newErwerbsitId;
        /// with old ids {3, 4} and new id 7, an entry with 4 becomes 7, while 5 and null stay as
        /// they are.
        /// </summary>
        public void ChangeErwerbsituation(int[] oldErwerbsitIds, int newErwerbsitId)
        {
            foreach (UePersonEx uePerson in m_uePersonenEx)
            {
                foreach (UePersonErwerbsit erwerbsit in uePerson.UePersonErwerbsite)
                {
                    if (erwerbsit.ErwerbsituationId.HasValue)
                    {
                        if (oldErwerbsitIds.Contains(erwerbsit.ErwerbsituationId.Value))
                            erwerbsit.ErwerbsituationId = new int?(newErwerbsitId);
                    }
                }
            }
        }
        /// <summary>
        /// Sets the employment-situation id of every entry of every person to null, deleted persons
        /// included.
        /// </summary>
        public void ResetErwerbsituation()
        {
            foreach (UePersonEx uePerson in m_uePersonenEx)
            {
                foreach (UePersonErwerbsit erwerbsit in uePerson.UePersonErwerbsite)
                    erwerbsit.ErwerbsituationId = new int?();
            }
        }

        /// <summary>
        /// The following reset methods each null one field on every person in the list.
        /// </summary>
        public void ResetAufenthaltstatus()
        {
            foreach (UePersonEx uePerson in m_uePersonenEx)
                uePerson.AufenthaltsstatusId = new int?();
        }

        public void ResetInChSeitJahr()
        {
            foreach (UePersonEx uePerson in m_uePersonenEx)
                uePerson.InChSeitJahr = new int?();
        }

        public void ResetAusbildung()
        {
            foreach (UePersonEx uePerson in m_uePersonenEx)
                uePerson.AusbildungId = new int?();
        }
 
        public void ResetBeschaeftigungsgrad()
        {
            foreach (UePersonEx person in m_uePersonenEx)
                person.BeschaeftigungsgradId = new int?();
        }
    }
}
