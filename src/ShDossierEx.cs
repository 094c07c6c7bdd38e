using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using Concevis.Diagnostics;

using SOSTAT.Entities.Model;
using SOSTAT.Services.Properties;
using SOSTAT.Services.Repository;

namespace SOSTAT.Services
{
    #region delegate ShDossierEx(ICloneable)

    /// <summary>
    /// This is a case file that owns its applicant, address, persons and per-topic lists, keyed by
    /// (ShDossierId, Version). It loads and saves them together and restricts each table to the
    /// Leistungsarten that allow it.
    /// </summary>
    [Serializable]
    public class ShDossierEx : ShDossier
    {
        public delegate void EventDelegate(EventArgs e);

        #region member

        // Strongley typed member
        private Adresse m_adresse = new Adresse();
        private Antragsteller m_antragsteller = new Antragsteller();
        private AntragstellerAlbv m_antragstellerAlbv = new AntragstellerAlbv();
        private AntragstellerBedarfList m_antragstellerBedarfList = new AntragstellerBedarfList();
        private AntragstellerEinkommenList m_antragstellerEinkommenList = new AntragstellerEinkommenList();
        private AntragstellerErwerbsitList m_antragstellerErwerbsitList = new AntragstellerErwerbsitList();
        private ShAuszahlungMonatList m_auszahlungMonatList = new ShAuszahlungMonatList();
        private ShAusgabeList m_shAusgabeList = new ShAusgabeList();
        private ShBedarfList m_shBedarfList = new ShBedarfList();
        private ShDossierZusatzfeldList m_shDossierZusatzfeldList = new ShDossierZusatzfeldList();
        private ShMassnahmeList m_shMassnahmeList = new ShMassnahmeList();
        private ShMerkmalList m_shMerkmalList = new ShMerkmalList();
        private ShWbslEinkommenList m_shWbslEinkommenList = new ShWbslEinkommenList();
        private ShZusatzeinkommenList m_shZusatzeinkommenList = new ShZusatzeinkommenList();
        private HhPersonList m_hhPersonList = new HhPersonList();
        private UePersonList m_uePersonList;
        private AntragstellerBedarfListJura m_antragstellerBedarfListJura = new AntragstellerBedarfListJura();
        private ShDossierZusatzfeldListJura m_shDossierZusatzfeldListJura = new ShDossierZusatzfeldListJura();
        private NotizList m_notizList = new NotizList();
        private ShDossierPlausiList m_shDossierPlausiList = new ShDossierPlausiList();
        private ShDossierTerminList m_shDossierTerminList = new ShDossierTerminList();

        private double m_dTotalBetragEinkommenAntragsteller = 0d;
        private double m_dTotalBetragEinkommenUE = 0d;
        private double m_dTotalBetragVermoegen = 0d;

        // Keep track of tables only relevant for specified Leistungsarts
        TableToLeistungsart m_TableToLeistungsart = new TableToLeistungsart();

        #endregion

        #region ctor/dtor

        public ShDossierEx(bool bIsJura = false)
        {
            // IsJuraVersion decides whether the Jura Zusatzfeld and Bedarf lists take part in
            // Init, Load, Insert, Save and versioning.
            IsJuraVersion = bIsJura;
            // The UE list needs the Jura flag at construction. Changing IsJuraVersion later does
            // not rebuild this list.
            m_uePersonList = new UePersonList(IsJuraVersion);
        }

        #endregion

        #region method

        #region public virtual


        /// <summary>
        /// This raises AntragstellerUpdated when there are subscribers, and does nothing otherwise.
        /// The other On* methods follow the same pattern for their events.
        /// </summary>
        public virtual void OnAntragstellerUpdated(AntragstellerChangedEventArgs e)
        {
            if (AntragstellerUpdated != null)
                AntragstellerUpdated(this, e);
        }

        public virtual void OnHhPersonDeleted(EventArgs e)
        {
            if (HhPersonDeleted != null)
                HhPersonDeleted(this, e);
        }

        public virtual void OnHhPersonUpdated(HhPersonChangedEventArgs e)
        {
            if (HhPersonUpdated != null)
                HhPersonUpdated(this, e);
        }
        

        public virtual void OnUePersonAdded(EventArgs e)
        {
            if (UePersonAdded != null)
                UePersonAdded(this, e);
        }

        public virtual void OnUePersonDeleted(EventArgs e)
        {
            if (UePersonDeleted != null)
                UePersonDeleted(this, e);
        }

        public virtual void OnUePersonUpdated(UePersonChangedEventArgs e)
        {
            if (UePersonUpdated != null)
                UePersonUpdated(this, e);
        }

        public virtual void OnEinkommenBetragChanged(EventArgs e)
        {
            if (EinkommenBetragChanged != null)
                EinkommenBetragChanged(this, e);
        }

        public virtual void OnShAuszahlungMonatChanged(ShAuszahlungMonatChangedEventArgs e)
        {
            if (ShAuszahlungMonatChanged != null)
                ShAuszahlungMonatChanged(this, e);
        }

        public virtual void OnTotalEinkommenBetragChanged(TotalEinkommenChangedEventArgs e)
        {
            if (TotalEinkommenBetragChanged != null)
                TotalEinkommenBetragChanged(this, e);
        }

        #endregion

        #region public override

        #endregion

        #region public

        /// <summary>
        /// 1)Inits all dependent entities (adresse, antragsteller, ...) and
        /// 2)instantiate the dependent entities
        /// </summary>
        public bool InitDependentEntities()
        {
            bool bResult = false;

            int? nShDossierId = null;
            int? nVersion = null;
            if (!IsNew)
            {
                nShDossierId = ShDossierId;
                nVersion = Version;
            }

            // The && chain stops at the first Init that returns false, and later lists stay as
            // they were. The Jura lists are only initialised once every base list has succeeded.
            // For a new dossier, the id and version are passed as null, so the lists start without
            // a key until Insert stamps them.
            if (InitAntragstellerAlbv()
            && InitAntragstellerBedarf(nShDossierId, nVersion)
            && InitAntragstellerEinkommen(nShDossierId, nVersion)
            && InitAntragstellerErwerbsite(nShDossierId, nVersion)
            && InitAuszahlungMonate(nShDossierId, nVersion)
            && InitShAusgaben(nShDossierId, nVersion)
            && InitShBedarfe(nShDossierId, nVersion)
            && InitShDossierZusatzfeld(nShDossierId, nVersion)
            && InitShMassnahme(nShDossierId, nVersion)
            && InitShMerkmal()
            && InitShWbslEinkommen(nShDossierId, nVersion)
            && InitShZusatzeinkommen(nShDossierId, nVersion)
            && InitHhPersonen()
            && InitUePersonen())
            {
                bResult = true;
            }

            // The Jura block can only run after the base chain above has set bResult to true.
            if (bResult)
            {
                if (IsJuraVersion)
                {
                    if (InitShDossierZusatzfeldJura(nShDossierId, nVersion)
                        && InitAntragstellerBedarfJura(nShDossierId, nVersion))
                    {
                        bResult = true;
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Notes, checks and reminders are initialised in order, and initialisation stops at the
        /// first failure.
        /// </summary>
        public bool InitExtraEntities()
        {
            bool bResult = false;

            if (InitNotizen()
                && InitPlausis()
                && InitTermine())
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Sets all child entities to 'neu'/'new': create a new SHDossier based on the contents
        /// of an Operative Dossier.
        /// </summary>
        public void SetNew()
        {
            // This clears the insert date and the processed flag so that the copy is stored as a
            // new dossier. Each child list is reset the same way, so SaveAll takes the insert path
            // for all of them. The applicant and the ALBV row only get InsDat cleared, and
            // m_adresse is left as it is.
            InsDat = null;
            Bearbeitet = 0;

            Antragsteller.InsDat = null;
            m_antragstellerBedarfList.SetNew();
            m_antragstellerEinkommenList.SetNew();
            m_antragstellerErwerbsitList.SetNew();
            m_antragstellerAlbv.InsDat = null;
            m_auszahlungMonatList.SetNew();
            m_shAusgabeList.SetNew();
            m_shBedarfList.SetNew();
            m_shDossierZusatzfeldList.SetNew();
            m_shMassnahmeList.SetNew();
            m_shMerkmalList.SetNew();
            m_shWbslEinkommenList.SetNew();
            m_shZusatzeinkommenList.SetNew();
            m_hhPersonList.SetNew();
            m_uePersonList.SetNew();

            if (IsJuraVersion)
            {
                m_shDossierZusatzfeldListJura.SetNew();
                m_antragstellerBedarfListJura.SetNew();
            }

            m_notizList.SetNew();
            m_shDossierPlausiList.SetNew();
            m_shDossierTerminList.SetNew();
        }

        /// <summary>
        /// Initializes the Neubezueger flag and sets the new Leistungsart.
        /// </summary>
        /// <param name="nNewLeistungsartId"></param>
        public void SetLeistungsartWithNeubezuegerInit(int? nNewLeistungsartId)
        {
            // The Neubezueger flag is derived from the old Leistungsart, before it is replaced.
            // Swapping these two lines would derive it from the new one.
            SetNeubezueger();

            ShLeistungsartId = nNewLeistungsartId;
        }

        /// <summary>
        /// Inits all persisted entities (adresse, antragsteller, ...)
        /// </summary>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        public bool LoadAll(CDbObjectFactory dbObjectFactory, bool bLoadZusatzFelder = true)
        {
            bool bResult = true;
            // The factory has to be set on DbRow before SelectDb, and every child load reads
            // DbRow.DbObjectFactory rather than the parameter.
            DbRow.DbObjectFactory = dbObjectFactory;
            bResult = DbRow.SelectDb();

            // Dependent entities are loaded only when the dossier row and the initialisation both
            // succeeded. Extra entities below are loaded regardless, and a failed extra load does
            // not change the result, because LoadExtraEntities always returns true.
            bResult &= InitDependentEntities();
            if (bResult)
                bResult &= LoadDependentEntities(dbObjectFactory, bLoadZusatzFelder);

            bResult &= LoadExtraEntities(dbObjectFactory);

            return bResult;
        }

        /// <summary>
        /// Loads all dependent entities (Adresse, Antragsteller, ...)
        /// </summary>
        /// <param name="dbObjectFactory"></param>
        /// <param name="bLoadZusatzfelder">The parameter 'bLoadZusatzfelder' is false, because there are databases,
        /// where the calc.SHDOSSIER_ZUSATZFELD is filled with garbage species JTA-2307.</param>
        public bool LoadDependentEntities(CDbObjectFactory dbObjectFactory, bool bLoadZusatzfelder = true)
        {
            // This method only traces failures and always returns true, so callers cannot detect a
            // missing address or applicant from its result. The order matters only for the trace
            // output.
            if (!LoadAdresse(dbObjectFactory))
                CTrace.TraceError(Resources.IDS_LOAD_ADRESSE_FAILED);

            if (!LoadAntragsteller())
                CTrace.TraceError(Resources.IDS_LOAD_ANTRAGSTELLER_FAILED);

            LoadAntragstellerAlbv();

            LoadAntragstellerBedarf();

            if (!LoadAntragstellerEinkommen())
                CTrace.TraceError(Resources.IDS_LOAD_ANTRAGSTELLEREINKOMMEN_FAILED);

            if (!LoadAntragstellerErwerbsite())
                CTrace.TraceError(Resources.IDS_LOAD_ANTRAGSTELLER_ERWERBSITUATION_FAILED);

            if (!LoadAuszahlungMonate())
                CTrace.TraceError(Resources.IDS_LOAD_AUSZAHLUNG_MONAT_FAILED);

            if (!LoadShAusgaben())
                CTrace.TraceError(Resources.IDS_LOAD_SHAUSGABEN_FAILED);

            if (!LoadShBedarfe())
                CTrace.TraceError(Resources.IDS_LOAD_SHBEDARF_FAILED);

            // When bLoadZusatzfelder is false, the Zusatzfeld lists, including the Jura ones
            // below, keep whatever Init gave them. A later save then writes that state.
            if (bLoadZusatzfelder)
            {
                if (!LoadShDossierZusatzfeld())
                    CTrace.TraceError(Resources.IDS_LOAD_SHDOSSIERZUSATZFELD_FAILED);
            }

            LoadShMassnahme();

            if (!LoadShMerkmal())
                CTrace.TraceError(Resources.IDS_LOAD_SHMERKMAL_FAILED);

            if (!LoadShWbslEinkommen())
                CTrace.TraceError(Resources.IDS_LOAD_SHWBSLEINKOMMEN_FAILED);

            if (!LoadShZusatzeinkommen())
                CTrace.TraceError(Resources.IDS_LOAD_SHZUSATZEINKOMMEN_FAILED);

            if (!LoadHhPersonen(dbObjectFactory))
                CTrace.TraceError(Resources.IDS_LOAD_HHPERSONEN_FAILED);

            if (!LoadUePersonen(dbObjectFactory))
                CTrace.TraceError(Resources.IDS_LOAD_UEPERSONEN_FAILED);

            if (IsJuraVersion && bLoadZusatzfelder)
            {
                if (!LoadShDossierZusatzfeldJura())
                    CTrace.TraceError(Resources.IDS_LOAD_SHDOSSIERZUSATZFELD_JURA_FAILED);

                if (!LoadAntragstellerBedarfJura())
                    CTrace.TraceError(Resources.IDS_LOAD_ANTRAGSTELLER_BEDARF_JURA_FAILED);
            }

            return true;
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        public bool LoadUePersonen(CDbObjectFactory dbObjectFactory)
        {
            // This reads DbRow.DbObjectFactory, not the parameter, so the factory must already be
            // set on DbRow before calling.
            bool bResult = m_uePersonList.Load(DbRow.DbObjectFactory, ShDossierId, Version, ShLeistungsartId);
            // WeitereUeEinkommen is stored as 1 or 0 on the dossier. Any value other than 1,
            // including null, turns into false.
            m_uePersonList.WeitereUEEinkommen = (WeitereUeEinkommen == 1) ? true : false;
            return bResult; 
        }

        /// <summary>
        /// Loads extra entities not needed for main functionality (Notizen, ...)
        /// </summary>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        public bool LoadExtraEntities(CDbObjectFactory dbObjectFactory)
        {
            if (!LoadNotizen(dbObjectFactory))
                CTrace.TraceError(Resources.IDS_LOAD_NOTIZEN_FAILED);

            LoadPlausis(dbObjectFactory);
            LoadTermine(dbObjectFactory);

            return true;
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        public bool LoadNotizen(CDbObjectFactory dbObjectFactory)
        {
            // This loads with the dossier row's factory, not the passed factory.
            return m_notizList.Load(DbRow.DbObjectFactory, ShDossierId, Version);
        }

        public bool LoadPlausis(CDbObjectFactory dbObjectFactory)
        {
            return m_shDossierPlausiList.Load(DbRow.DbObjectFactory, ShDossierId, Version);
        }

        public bool LoadTermine(CDbObjectFactory dbObjectFactory)
        {
            return m_shDossierTerminList.Load(DbRow.DbObjectFactory, ShDossierId, Version);
        }

        /// <summary>
        /// Saves all dependent entities (Adresse, Antragsteller, ...)
        /// </summary>
        public bool SaveAll(CDbObjectFactory dbFactory,
                                DbTransaction dbTransaction,
                                bool bUseOptimisticLocking,
                                bool bForceNewDossiernummer)
        {
            bool bResult = true;

            // The dossier row is saved first, so that ShDossierId and Version are available when
            // the children are inserted under them. A child failure makes the call return false,
            // but it does not undo rows already written. Rolling back is left to the owner of
            // dbTransaction.
            if (IsNew)
            {
                // recreate Dossiernummer with an account to possible imported Dossiernummern
                // and the debugging purpose (CImportCittiagov.ImportXmlAsDBfile())
                if (bForceNewDossiernummer)
                    Dossiernummer = BoDossier.GetDossiernummerBySequence(dbFactory, dbTransaction);

                bResult &= Save(dbFactory, dbTransaction, bUseOptimisticLocking);
                if (bResult)
                    bResult &= InsertDependentEntities(dbTransaction);

                if (bResult)
                    bResult &= InsertExtraEntities(dbTransaction);
            }
            else
            {
                bResult &= Save(dbFactory, dbTransaction, bUseOptimisticLocking);
                if (bResult)
                    bResult &= UpdateDependentEntities(dbTransaction);

                if (bResult)
                    bResult &= UpdateExtraEntities(dbTransaction);
            }

            return bResult;
        }

        /// <summary>
        /// Inserts all relevant dependent entities (Adresse, Antragsteller, ...)
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        public bool InsertDependentEntities(DbTransaction dbTransaction)
        {
            bool bResult = false;

            if (InsertAdresse(dbTransaction)
                && InsertAntragsteller(dbTransaction)
                && InsertAntragstellerAlbv(dbTransaction)
                && InsertAntragstellerBedarf(dbTransaction)
                && InsertAntragstellerEinkommen(dbTransaction)
                && InsertAntragstellerErwerbsite(dbTransaction)
                && InsertAuszahlungMonate(dbTransaction)
                && InsertShAusgaben(dbTransaction)
                && InsertShBedarfe(dbTransaction)
                && InsertShDossierZusatzfeld(dbTransaction)
                && InsertShMassnahme(dbTransaction)
                && InsertShMerkmal(dbTransaction)
                && InsertShWbslEinkommen(dbTransaction)
                && InsertShZusatzeinkommen(dbTransaction)
                && InsertHHPersonen(dbTransaction)
                && InsertUePersonen(dbTransaction))
            {
                bResult = true;
            }

            if (bResult)
            {
                if (IsJuraVersion)
                {
                    if (InsertShDossierZusatzfeldJura(dbTransaction)
                        && InsertAntragstellerBedarfJura(dbTransaction))
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Inserts all relevant extra entities (Notizen, ...)
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        public bool InsertExtraEntities(DbTransaction dbTransaction)
        {
            bool bResult = false;

            if (InsertNotizen(dbTransaction)
                && InsertPlausis(dbTransaction)
                && InsertTermine(dbTransaction))
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Updates all relevant dependent entities (Adresse, Antragsteller, ...)
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        public bool UpdateDependentEntities(DbTransaction dbTransaction)
        {
            bool bResult = false;

            // MutUsr is copied to the address only when the address has changed, so an unchanged
            // address keeps its previous mutation user.
            if (m_adresse.Modified)
                m_adresse.MutUsr = MutUsr;

            if (SaveAdresse(dbTransaction)
                && SaveAntragsteller(dbTransaction)
                && SaveAntragstellerAlbv(dbTransaction)
                && SaveAntragstellerBedarf(dbTransaction)
                && SaveAntragstellerEinkommen(dbTransaction)
                && SaveAntragstellerErwerbsite(dbTransaction)
                && SaveAuszahlungMonate(dbTransaction)
                && SaveShAusgaben(dbTransaction)
                && SaveShBedarfe(dbTransaction)
                && SaveShDossierZusatzfeld(dbTransaction)
                && SaveShMassnahme(dbTransaction)
                && SaveShMerkmal(dbTransaction)
                && SaveShWbslEinkommen(dbTransaction)
                && SaveShZusatzeinkommen(dbTransaction)
                && SaveHhPersonen(dbTransaction)
                && SaveUePersonen(dbTransaction))
            {
                bResult = true;
            }

            if (bResult)
            {
                if (IsJuraVersion)
                {
                    if (SaveShDossierZusatzfeldJura(dbTransaction)
                        && SaveAntragstellerBedarfJura(dbTransaction))
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
            }

            return bResult;
        }

        public bool UpdateExtraEntities(DbTransaction dbTransaction)
        {
            bool bResult = false;

            if (SaveNotizen(dbTransaction)
                && SavePlausis(dbTransaction)
                && SaveTermine(dbTransaction))
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Updates the specified dependent table with the given version number.
        /// Builds the foreign keys of the dependent tables (antragsteller, adresse, ...)
        /// </summary>
        /// <param name="nVersion"></param>
        public void ChangeVersion(int nVersion)
        {
            Version = nVersion;

            // The shape of the new version number sets the Neubezueger flag. A 4-digit version
            // such as 2015 clears it to 0. A version whose text starts with "13", such as 13001 or
            // 130, sets it to 1. Any other shape, for example 12001 or 99999, leaves the flag as
            // it was. The length check comes first, so a 4-digit version starting with 13, such as
            // 1301, gives 0.
            if (Version.ToString().Count() == 4)
            {
                Neubezuegerrecord = 0;
            }
            else if (Version.ToString().StartsWith("13"))
            {
                Neubezuegerrecord = 1;
            }

            // Every child must carry the same Version as the dossier, because they are loaded and
            // saved by the (ShDossierId, Version) pair. A list left out here would be written
            // under the old version.
            Antragsteller.Version = nVersion;
            m_antragstellerAlbv.Version = nVersion;

            m_antragstellerBedarfList.ChangeVersion(nVersion);
            m_antragstellerEinkommenList.ChangeVersion(nVersion);
            m_antragstellerErwerbsitList.ChangeVersion(nVersion);
            m_auszahlungMonatList.ChangeVersion(nVersion);
            m_shAusgabeList.ChangeVersion(nVersion);
            m_shBedarfList.ChangeVersion(nVersion);
            m_shDossierZusatzfeldList.ChangeVersion(nVersion);
            m_shMassnahmeList.ChangeVersion(nVersion);
            m_shMerkmalList.ChangeVersion(nVersion);
            m_shWbslEinkommenList.ChangeVersion(nVersion);
            m_shZusatzeinkommenList.ChangeVersion(nVersion);
            m_hhPersonList.ChangeVersion(nVersion);
            m_uePersonList.ChangeVersion(nVersion);
            m_notizList.ChangeVersion(nVersion);
            m_shDossierPlausiList.ChangeVersion(nVersion);
            m_shDossierTerminList.ChangeVersion(nVersion);

            // The Jura lists are versioned only in the Jura variant. Elsewhere they are never
            // loaded or saved, so their version is not used.
            if (IsJuraVersion)
            {
                m_shDossierZusatzfeldListJura.ChangeVersion(nVersion);
                m_antragstellerBedarfListJura.ChangeVersion(nVersion);
            }
        }

        /// <summary>
        /// Initialisiert den Sektion 'Verwaltung'.
        /// Initializes the section 'Verwaltung'.
        /// </summary>
        /// <param name="dbObjectFactory"></param>
        /// <param name="dbTransaction"></param>
        public void DeleteSektionVerwaltung(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
        {
            // These are in-memory field resets on the dossier row. Nothing is written until the
            // dossier is saved.
            AntragsartId = null;
            FrueherUnterstuetzt = null;
            DauerUnterstuetzungMt = null;
            DatErsteAuszahlung = null;
            BetragTotAuszahlungen = null;
            BetragTotAuszKrankheit = null;
            BetragAusbezahltElBund = null;
            BetragAusbezBeihilfeKanton = null;
            BetragAusbezZuschussGem = null;
            BezugStichtag = null;
            DatLetzteZahlung = null;
            Ueberbrueckung = null;
            BeendigungsgrundId = null;
            DatAbgeschlossen = null;


            // ALBV
            if (BoShLeistungsart.IsALBV(ShLeistungsartId))
            {
                m_antragstellerAlbv.Delete(dbObjectFactory, dbTransaction);

                foreach (var unterstuetzung in UePersonList)
                {
                    unterstuetzung.UePersonAlbv.Delete(DbRow.DbObjectFactory, dbTransaction);
                }
            }

            // alle ShAuszahlungMonat löschen
            m_auszahlungMonatList.Delete();
        }

        /// <summary>
        /// Deletes all entities (Bedarfe, Auszahlungen, Einkommen, Unterentities)
        /// aus dem lokalen Datensatz except Antragsteller records
        /// </summary>
        /// <param name="cDbObjectFactory"></param>
        /// <param name="dbTransaction"></param>
        public void DeleteEinkommen(CDbObjectFactory cDbObjectFactory, DbTransaction dbTransaction)
        {
            // The income, need, payment, expense and additional-income lists are re-initialised
            // under the current key, which drops their loaded entries. Applicant records
            // themselves are kept.
            m_antragstellerEinkommenList.Init(cDbObjectFactory, EinkommenBetragChanged, ShDossierId, Version);

            m_antragstellerBedarfList.Init(cDbObjectFactory, ShDossierId, Version);

            InitAuszahlungMonate(ShDossierId, Version);

            InitShAusgaben(ShDossierId, Version);

            InitShBedarfe(ShDossierId, Version);

            InitShZusatzeinkommen(ShDossierId, Version);

            // Die UE-Personen-Einkommen und Bedarfe initialisieren
            foreach (var _uePerson in m_uePersonList)
            {
                _uePerson.UeBedarfDbRow.Clear();
                _uePerson.InitUePersonBedarf(ShDossierId, Version, _uePerson.UePersonId);

                _uePerson.UeEinkommenDbRow.Clear();
                _uePerson.InitUePersonEinkommen(ShDossierId, Version, _uePerson.UePersonId);
            }
        }

        public void SetNeubezueger()
        {
            // The flag is 1 exactly when the current Leistungsart is WBSL, and 0 otherwise,
            // including when the Leistungsart is null.
            bool bNeubezueger = BoShLeistungsart.IsWbsl(ShLeistungsartId);
            Neubezuegerrecord = bNeubezueger ? 1 : 0;
        }

        /// <summary>
        /// Returns the relevant Leistungsart for the current Leistungsart
        /// and the Aufenthaltsstatus of the Antragsteller.
        /// </summary>
        /// <param name="nJahr"></param>
        /// <returns></returns>
        public int? GetNewShLeistungsartFromAufenthaltStatus(int? nJahr)
        {
            return GetNewShLeistungsartFromAufenthaltStatus(nJahr, ShLeistungsartId, Antragsteller.AufenthaltsstatusId);
        }

        /// <summary>
        /// Returns the relevant Leistungsart, in case of a Neubezueger, 
        /// depending on the given Aufenthaltstatus
        /// </summary>
        /// <param name="nJahr"></param>
        /// <param name="nShLeistungsartId"></param>
        /// <param name="nAufenthaltsstatusId"></param>
        /// <returns></returns>
        public static int? GetNewShLeistungsartFromAufenthaltStatus(int? nJahr, int? nShLeistungsartId, int? nAufenthaltsstatusId)
        {
            int? nNewShLeistungsartId = null;

            // Only source Leistungsarten 1 to 5 are considered. Any other id, or null, returns
            // null, and callers must read null as "keep the current Leistungsart", not as "clear
            // it". Note that 40 and 50 are outside this range, so the checks against 40 and 50
            // further down never match for inputs that get past this guard.
            if (nShLeistungsartId == null || (nShLeistungsartId < 1 || nShLeistungsartId > 5))
                return nNewShLeistungsartId;

            // From 2016 on, a status of 14 or 15 moves a case to Leistungsart 40 and a status of
            // 19 or 20 moves it to 50, but only when the case is not already in that target. The
            // two checks run in sequence, so if both were to match, the 50 assignment would win
            // because it comes last. Example: year 2016, Leistungsart 3, status 19 gives 50. The
            // same inputs with Leistungsart 50 give null, meaning no change.
            if (nJahr >= 2016)
            {
                if (nShLeistungsartId.Value != 40) //  nShLeistungsart != 40 is short for no 'FALLA'  
                if (nAufenthaltsstatusId == 14 ||
                    nAufenthaltsstatusId == 15)
                {
                            nNewShLeistungsartId = 40; //Leistungsart FALL. ['FALLA' only] 
                }

                if (nShLeistungsartId.Value != 50) //  nShLeistungsart != 50 is short for no 'FIZ' 
                if (nAufenthaltsstatusId == 19 ||
                    nAufenthaltsstatusId == 20)
                {
                            nNewShLeistungsartId = 50; //Leistungsart Fausi-FIZ (M-5414)
                }
            }
            else
            {
                // Before 2016 this maps 40 back to 1 and 50 to null. Because of the range guard
                // above, neither branch can be reached with the current bounds. Widening the guard
                // would switch them on.
                if (nShLeistungsartId == 40) //  nShLeistungsart = 40 is 'FALLA'  
                {
                        nNewShLeistungsartId= 1; //Leistungsart Normalfall
                }

                if (nShLeistungsartId == 50)
                {
                    // Wechsel von FIZ-Unterstützung zu normaler Sozialhilfe
                    nNewShLeistungsartId = null; //Leistungsart 'null' (M-5414)
                }
            }

            return nNewShLeistungsartId;
        }

        public override void OnLeistungsartChanged(EventArgs e)
        {
            base.OnLeistungsartChanged(e);
        }

        #endregion

        #region private

        /// <summary>
        /// A fresh ALBV object replaces any loaded one, bound to the dossier's factory.
        /// </summary>
        private bool InitAntragstellerAlbv()
        {
            m_antragstellerAlbv = new AntragstellerAlbv();
            m_antragstellerAlbv.DbRow.DbObjectFactory = DbRow.DbObjectFactory;
            return true;
        }

        private bool InitAntragstellerBedarf(int? shDossierId, int? version)
        {
            return m_antragstellerBedarfList.Init(DbRow.DbObjectFactory, shDossierId, version);
        }

        private bool InitAntragstellerBedarfJura(int? shDossierId, int? version)
        {
            return m_antragstellerBedarfListJura.Init(DbRow.DbObjectFactory, shDossierId, version);
        }

        private bool InitAntragstellerEinkommen(int? shDossierId, int? version)
        {
            return m_antragstellerEinkommenList.Init(DbRow.DbObjectFactory, EinkommenBetragChanged, shDossierId, version);
        }

        private bool InitAntragstellerErwerbsite(int? shDossierId, int? version)
        {
            return m_antragstellerErwerbsitList.Init(DbRow.DbObjectFactory, shDossierId, version);
        }
        
        private bool InitAuszahlungMonate(int? shDossierId, int? version)
        {
            return m_auszahlungMonatList.Init(DbRow.DbObjectFactory, shDossierId, version);
        }

        private bool InitShAusgaben(int? shDossierId, int? version)
        {
            return m_shAusgabeList.Init(DbRow.DbObjectFactory, shDossierId, version);
        }

        private bool InitShBedarfe(int? shDossierId, int? version)
        {
            return m_shBedarfList.Init(DbRow.DbObjectFactory, shDossierId, version);
        }

        private bool InitShDossierZusatzfeld(int? shDossierId, int? version)
        {
            return m_shDossierZusatzfeldList.Init(DbRow.DbObjectFactory, shDossierId, version);
        }

        private bool InitShDossierZusatzfeldJura(int? shDossierId, int? version)
        {
            return m_shDossierZusatzfeldListJura.Init(DbRow.DbObjectFactory, shDossierId, version);
        }

        private bool InitShMassnahme(int? shDossierId, int? version)
        {
            return m_shMassnahmeList.Init(DbRow.DbObjectFactory, shDossierId, version);
        }

        private bool InitShMerkmal()
        {
            return m_shMerkmalList.Init(DbRow.DbObjectFactory);
        }

        private bool InitShWbslEinkommen(int? sh_dossier_id, int? version)
        {
            return m_shWbslEinkommenList.Init(DbRow.DbObjectFactory, sh_dossier_id, version);
        }

        private bool InitShZusatzeinkommen(int? sh_dossier_id, int? version)
        {
            return m_shZusatzeinkommenList.Init(DbRow.DbObjectFactory, sh_dossier_id, version);
        }

        private bool InitHhPersonen()
        {
            return m_hhPersonList.Init(DbRow.DbObjectFactory);
        }

        private bool InitUePersonen()
        {
            return m_uePersonList.Init(DbRow.DbObjectFactory);
        }

        private bool InitNotizen()
        {
            // Notes, checks and reminders are told whether the dossier is new, so they start empty
            // rather than bound to a stored key.
            return m_notizList.Init(DbRow.DbObjectFactory, IsNew);
        }

        private bool InitPlausis()
        {
            return m_shDossierPlausiList.Init(DbRow.DbObjectFactory, IsNew);
        }

        private bool InitTermine()
        {
            return m_shDossierTerminList.Init(DbRow.DbObjectFactory, IsNew);
        }

        /// <summary>
        /// Determines the relevant Adresse record and sets the adress member
        /// </summary>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        private bool LoadAdresse(CDbObjectFactory dbObjectFactory)
        {
            bool bResult = false;

            int? nAdresseId = BoDossier.GetAdresseId(ShDossierId, Version, dbObjectFactory);
            // A dossier with no linked address returns false, and m_adresse keeps its earlier
            // values.
            if (nAdresseId != null)
            {
                // The cast is done only after the null check, so it cannot throw here.
                m_adresse.AdresseId = (int)nAdresseId;
                m_adresse.DbRow.DbObjectFactory = DbRow.DbObjectFactory;
                bResult = m_adresse.DbRow.SelectDb();
            }
            return bResult;
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <returns></returns>
        private bool LoadAntragsteller()
        {
            m_antragsteller.ShDossierId = ShDossierId;
            m_antragsteller.Version = Version;
            m_antragsteller.DbRow.DbObjectFactory = DbRow.DbObjectFactory;
            return m_antragsteller.DbRow.SelectDb();
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <returns></returns>
        private bool LoadAntragstellerAlbv()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            // When the table is not allowed for this Leistungsart, the member stays at its
            // initialised state and the load reports success. The SelectDb result below is
            // ignored.
            if (!m_TableToLeistungsart.IsAllowedInContext(AntragstellerAlbv.StaticTableName, ShLeistungsartId))
                return bResult;

            m_antragstellerAlbv.ShDossierId = ShDossierId;
            m_antragstellerAlbv.Version = Version;
            m_antragstellerAlbv.DbRow.DbObjectFactory = DbRow.DbObjectFactory;
            m_antragstellerAlbv.DbRow.SelectDb();

            return true;
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <returns></returns>
        private bool LoadAntragstellerBedarf()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            if (!m_TableToLeistungsart.IsAllowedInContext(AntragstellerBedarf.StaticTableName, ShLeistungsartId))
                return bResult;

            m_antragstellerBedarfList.Load(DbRow.DbObjectFactory, ShDossierId, Version);

            return bResult;
        }

        private bool LoadAntragstellerBedarfJura()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            if (!m_TableToLeistungsart.IsAllowedInContext(AntragstellerBedarfJura.StaticTableName, ShLeistungsartId))
                return bResult;
            m_antragstellerBedarfListJura.Load(DbRow.DbObjectFactory, ShDossierId, Version);

            return bResult;
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <returns></returns>
        private bool LoadAntragstellerEinkommen()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            if (!m_TableToLeistungsart.IsAllowedInContext(AntragstellerEinkommen.StaticTableName, ShLeistungsartId))
                return bResult;

            m_antragstellerEinkommenList.Load(DbRow.DbObjectFactory, ShDossierId, Version);
            return bResult;
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <returns></returns>
        private bool LoadAntragstellerErwerbsite()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            if (!m_TableToLeistungsart.IsAllowedInContext(AntragstellerErwerbsit.StaticTableName, ShLeistungsartId))
                return bResult;
            m_antragstellerErwerbsitList.Load(DbRow.DbObjectFactory, ShDossierId, Version);

            return bResult;
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <returns></returns>
        private bool LoadAuszahlungMonate()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            if (!m_TableToLeistungsart.IsAllowedInContext(ShAuszahlungMonat.StaticTableName, ShLeistungsartId))
                return bResult;

            m_auszahlungMonatList.Load(DbRow.DbObjectFactory, ShDossierId, Version);

            return bResult;
        }

        private bool LoadShAusgaben()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            if (!m_TableToLeistungsart.IsAllowedInContext(ShAusgabe.StaticTableName, ShLeistungsartId))
                return bResult;
            m_shAusgabeList.Load(DbRow.DbObjectFactory, ShDossierId, Version);

            return bResult;
        }

        private bool LoadShBedarfe()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            if (!m_TableToLeistungsart.IsAllowedInContext(ShBedarf.StaticTableName, ShLeistungsartId))
                return bResult;
            m_shBedarfList.Load(DbRow.DbObjectFactory, ShDossierId, Version);

            return bResult;
        }

        private bool LoadShDossierZusatzfeld()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            if (!m_TableToLeistungsart.IsAllowedInContext(ShDossierZusatzfeld.StaticTableName, ShLeistungsartId))
                return bResult;
            m_shDossierZusatzfeldList.Load(DbRow.DbObjectFactory, ShDossierId, Version);

            return bResult;
        }

        private bool LoadShDossierZusatzfeldJura()
        {
            // The Jura Zusatzfeld load does not check the Leistungsart and always reports success.
            bool bResult = true;
            m_shDossierZusatzfeldListJura.Load(DbRow.DbObjectFactory, ShDossierId, Version);

            return bResult;
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <returns></returns>
        private bool LoadShMassnahme()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            if (!m_TableToLeistungsart.IsAllowedInContext(ShMassnahme.StaticTableName, ShLeistungsartId))
                return bResult;
            m_shMassnahmeList.Load(DbRow.DbObjectFactory, ShDossierId, Version);


            return bResult;
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <returns></returns>
        private bool LoadShMerkmal()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            if (!m_TableToLeistungsart.IsAllowedInContext(ShMerkmal.StaticTableName, ShLeistungsartId))
                return bResult;
            m_shMerkmalList.Load(DbRow.DbObjectFactory, ShDossierId, Version);

            return bResult;
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <returns></returns>
        private bool LoadShWbslEinkommen()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            if (!m_TableToLeistungsart.IsAllowedInContext(ShWbslEinkommen.StaticTableName, ShLeistungsartId))
                return bResult;
            m_shWbslEinkommenList.Load(DbRow.DbObjectFactory, ShDossierId, Version);

            return bResult;
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <returns></returns>
        private bool LoadShZusatzeinkommen()
        {
            // Only store the record, if the table is allowed in current ShLeistungsart context
            bool bResult = true;
            if (!m_TableToLeistungsart.IsAllowedInContext(ShZusatzeinkommen.StaticTableName, ShLeistungsartId))
                return bResult;
            m_shZusatzeinkommenList.Load(DbRow.DbObjectFactory, ShDossierId, Version);

            return bResult;
        }

        /// <summary>
        /// Member initialisations is part of Load()
        /// </summary>
        /// <param name="dbObjectFactory"></param>
        /// <returns></returns>
        private bool LoadHhPersonen(CDbObjectFactory dbObjectFactory)
        {
            return m_hhPersonList.Load(DbRow.DbObjectFactory, ShDossierId, Version);
        }

        /// <summary>
        /// Inserts the Adresse entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool InsertAdresse(DbTransaction dbTransaction)
        {
            bool bResult = false;

            // The new address is saved first and then linked to the dossier with its AdresseId.
            // The link must not be made before the save, because the id is only known afterwards.
            m_adresse.MutUsr = MutUsr;
            if (SaveAdresse(dbTransaction))
            {
                if (BoAdresse.InsertShDossierAdresse(dbTransaction, ShDossierId, Version, m_adresse.AdresseId))
                {
                    bResult = true;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Inserts the Antragsteller entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool InsertAntragsteller(DbTransaction dbTransaction)
        {
            // The applicant is keyed to the dossier before its first save.
            m_antragsteller.ShDossierId = ShDossierId;
            m_antragsteller.Version = Version;
            return SaveAntragsteller(dbTransaction);
        }

        /// <summary>
        /// Inserts the Antragsteller ALBV entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool InsertAntragstellerAlbv(DbTransaction dbTransaction)
        {
            m_antragstellerAlbv.ShDossierId = ShDossierId;
            m_antragstellerAlbv.Version = Version;
            return SaveAntragstellerAlbv(dbTransaction);
        }

        /// <summary>
        /// Inserts the Antragsteller Bedarf entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool InsertAntragstellerBedarf(DbTransaction dbTransaction)
        {
            // Insert stamps the rows with the new dossier key before the save. Saving first would
            // write them without a key.
            m_antragstellerBedarfList.Insert(ShDossierId, Version);
            return SaveAntragstellerBedarf(dbTransaction);
        }

        private bool InsertAntragstellerBedarfJura(DbTransaction dbTransaction)
        {
            m_antragstellerBedarfListJura.Insert(ShDossierId, Version);
            return SaveAntragstellerBedarfJura(dbTransaction);
        }

        /// <summary>
        /// Inserts the Antragsteller Antragstellereinkommen entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool InsertAntragstellerEinkommen(DbTransaction dbTransaction)
        {
            m_antragstellerEinkommenList.Insert(ShDossierId, Version);
            return SaveAntragstellerEinkommen(dbTransaction);
        }

        /// <summary>
        /// Inserts the Antragsteller Antragstellererwerbsit entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool InsertAntragstellerErwerbsite(DbTransaction dbTransaction)
        {
            m_antragstellerErwerbsitList.Insert(ShDossierId, Version);
            return SaveAntragstellerErwerbsite(dbTransaction);
        }

        /// <summary>
        /// Inserts the ShAuszahlungMonat entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool InsertAuszahlungMonate(DbTransaction dbTransaction)
        {
            m_auszahlungMonatList.Insert(ShDossierId, Version);
            return SaveAuszahlungMonate(dbTransaction);
        }

        private bool InsertShAusgaben(DbTransaction dbTransaction)
        {
            m_shAusgabeList.Insert(ShDossierId, Version);
            return SaveShAusgaben(dbTransaction);
        }

        private bool InsertShBedarfe(DbTransaction dbTransaction)
        {
            m_shBedarfList.Insert(ShDossierId, Version);
            return SaveShBedarfe(dbTransaction);
        }

        private bool InsertShDossierZusatzfeld(DbTransaction dbTransaction)
        {
            m_shDossierZusatzfeldList.Insert(ShDossierId, Version);
            return SaveShDossierZusatzfeld(dbTransaction);
        }
        private bool InsertShDossierZusatzfeldJura(DbTransaction dbTransaction)
        {
            m_shDossierZusatzfeldListJura.Insert(ShDossierId, Version);
            return SaveShDossierZusatzfeldJura(dbTransaction);
        }

        /// <summary>
        /// Inserts the Shmassnahme entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool InsertShMassnahme(DbTransaction dbTransaction)
        {
            m_shMassnahmeList.Insert(ShDossierId, Version);
            return SaveShMassnahme(dbTransaction);
        }

        private bool InsertShMerkmal(DbTransaction dbTransaction)
        {
            m_shMerkmalList.Insert(ShDossierId, Version);
            return SaveShMerkmal(dbTransaction);
        }

        /// <summary>
        /// Inserts the ShWbslEinkommen entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool InsertShWbslEinkommen(DbTransaction dbTransaction)
        {
            m_shWbslEinkommenList.Insert(ShDossierId, Version);
            return SaveShWbslEinkommen(dbTransaction);
        }

        /// <summary>
        /// Inserts the ShZusatzeinkommen entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool InsertShZusatzeinkommen(DbTransaction dbTransaction)
        {
            m_shZusatzeinkommenList.Insert(ShDossierId, Version);
            return SaveShZusatzeinkommen(dbTransaction);
        }

        /// <summary>
        /// Inserts the Hhperson entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool InsertHHPersonen(DbTransaction dbTransaction)
        {
            m_hhPersonList.Insert(ShDossierId, Version);
            return SaveHhPersonen(dbTransaction);
        }

        private bool InsertUePersonen(DbTransaction dbTransaction)
        {
            m_uePersonList.Insert(ShDossierId, Version);
            return SaveUePersonen(dbTransaction);
        }

        private bool InsertNotizen(DbTransaction dbTransaction)
        {
            m_notizList.Insert(ShDossierId, Version);
            return SaveNotizen(dbTransaction);
        }

        private bool InsertPlausis(DbTransaction dbTransaction)
        {
            m_shDossierPlausiList.Insert(ShDossierId, Version);
            return SavePlausis(dbTransaction);
        }

        private bool InsertTermine(DbTransaction dbTransaction)
        {
            m_shDossierTerminList.Insert(ShDossierId, Version);
            return SaveTermine(dbTransaction);
        }

        /// <summary>
        /// Saves the Adresse entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool SaveAdresse(DbTransaction dbTransaction)
        {
            // Child saves pass false as their third argument, while the dossier row itself uses
            // the caller's bUseOptimisticLocking.
            return m_adresse.Save(DbRow.DbObjectFactory, dbTransaction, false);
        }

        /// <summary>
        /// Saves the Antragsteller entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool SaveAntragsteller(DbTransaction dbTransaction)
        {
            return m_antragsteller.Save(DbRow.DbObjectFactory, dbTransaction, false);
        }

        /// <summary>
        /// Saves the Antragsteller ALBV entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool SaveAntragstellerAlbv(DbTransaction dbTransaction)
        {
            bool bResult = true;

            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(AntragstellerAlbv.StaticTableName, ShLeistungsartId))
                return bResult;

            // Clean record, if 'Keine Unterstützung' is true 
            if (m_antragstellerAlbv.KeineLeistung == 1)
            {
                m_antragstellerAlbv.BetragTotAuszahlungen = null;
                m_antragstellerAlbv.BetragZugesprochen = null;
                m_antragstellerAlbv.BezugStichtag = null;
                m_antragstellerAlbv.DatErsteAuszahlung = null;
                m_antragstellerAlbv.DatLetzteZahlung = null;
                m_antragstellerAlbv.AntragsartId = null;
            }

            bResult = m_antragstellerAlbv.Save(DbRow.DbObjectFactory, dbTransaction, false);

            return bResult;
        }

        /// <summary>
        /// Saves the Antragsteller Bedarf entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool SaveAntragstellerBedarf(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(AntragstellerBedarf.StaticTableName, ShLeistungsartId))
                return bResult;

            bResult = m_antragstellerBedarfList.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        private bool SaveAntragstellerBedarfJura(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(AntragstellerBedarfJura.StaticTableName, ShLeistungsartId))
                return bResult;
            bResult = m_antragstellerBedarfListJura.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        /// <summary>
        /// Saves the Antragsteller Antragstellereinkommen entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool SaveAntragstellerEinkommen(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(AntragstellerEinkommen.StaticTableName, ShLeistungsartId))
                return bResult;

            bResult = m_antragstellerEinkommenList.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        /// <summary>
        /// Saves the Antragsteller Antragstellererwerbsit entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool SaveAntragstellerErwerbsite(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(AntragstellerErwerbsit.StaticTableName, ShLeistungsartId))
                return bResult;
            bResult = m_antragstellerErwerbsitList.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        /// <summary>
        /// Saves the ShAuszahlungMonat entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool SaveAuszahlungMonate(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(ShAuszahlungMonat.StaticTableName, ShLeistungsartId))
                return bResult;

            bResult = m_auszahlungMonatList.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        private bool SaveShAusgaben(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(ShAusgabe.StaticTableName, ShLeistungsartId))
                return bResult;
            bResult = m_shAusgabeList.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        private bool SaveShBedarfe(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(ShBedarf.StaticTableName, ShLeistungsartId))
                return bResult;
            bResult = m_shBedarfList.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        private bool SaveShDossierZusatzfeld(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(ShDossierZusatzfeld.StaticTableName, ShLeistungsartId))
                return bResult;
            bResult = m_shDossierZusatzfeldList.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        private bool SaveShDossierZusatzfeldJura(DbTransaction dbTransaction)
        {
            // Unlike the other savers, this one has no Leistungsart check.
            return m_shDossierZusatzfeldListJura.Save(DbRow.DbObjectFactory, dbTransaction);
        }

        /// <summary>
        /// Saves the Shmassnahme entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool SaveShMassnahme(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(ShMassnahme.StaticTableName, ShLeistungsartId))
                return bResult;
            bResult = m_shMassnahmeList.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        /// <summary>
        /// Saves the ShMerkmal entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool SaveShMerkmal(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(ShMerkmal.StaticTableName, ShLeistungsartId))
                return bResult;
            bResult = m_shMerkmalList.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        /// <summary>
        /// Saves the ShWbslEinkommen entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool SaveShWbslEinkommen(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(ShWbslEinkommen.StaticTableName, ShLeistungsartId))
                return bResult;
            bResult = m_shWbslEinkommenList.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        /// <summary>
        /// Saves the ShZusatzeinkommen entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool SaveShZusatzeinkommen(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(ShZusatzeinkommen.StaticTableName, ShLeistungsartId))
                return bResult;
            bResult = m_shZusatzeinkommenList.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        /// <summary>
        /// Saves the Hhperson entity
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        private bool SaveHhPersonen(DbTransaction dbTransaction)
        {
            bool bResult = true;
            // Only store the record, if the table is allowed in current ShLeistungsart context
            if (!m_TableToLeistungsart.IsAllowedInContext(HhPerson.StaticTableName, ShLeistungsartId))
                return bResult;

            bResult = m_hhPersonList.Save(DbRow.DbObjectFactory, dbTransaction);

            return bResult;
        }

        private bool SaveUePersonen(DbTransaction dbTransaction)
        {
            // The UE list receives the Leistungsart so that it can filter its own tables, since
            // there is no context check here.
            return m_uePersonList.Save(DbRow.DbObjectFactory, dbTransaction, ShLeistungsartId);
        }

        private bool SaveNotizen(DbTransaction dbTransaction)
        {
            return m_notizList.Save(DbRow.DbObjectFactory, dbTransaction);
        }

        private bool SavePlausis(DbTransaction dbTransaction)
        {
            return m_shDossierPlausiList.Save(DbRow.DbObjectFactory, dbTransaction);
        }

        private bool SaveTermine(DbTransaction dbTransaction)
        {
            return m_shDossierTerminList.Save(DbRow.DbObjectFactory, dbTransaction);
        }

        /// <summary>
        /// Berechnet das Erwerbseinkommen bezogen auf einen Monat
        /// </summary>
        /// <returns>Das Erwerbseinkommen bezogen auf einen Monat als 'double'</returns>
        private double GetErwerbseinkommenProMonat()
        {
            double dErwerbseinkommen = 0;
            // Monthly income is the applicant's earned income plus both UE income fields of the
            // dossier row. Both UE fields are added on top when set, so the same income entered in
            // both fields is counted twice.
            dErwerbseinkommen = m_antragstellerEinkommenList.GetErwerbseinkommenBetrag();
            if (UeMonatseinkommen > 0)
                dErwerbseinkommen += (double)UeMonatseinkommen;

            // Annual net income is spread evenly over twelve months. For example, 24000 adds 2000
            // per month. Zero, negative and null values are skipped entirely, both here and for
            // the monthly amount above.
            if (UeJahresnettoeinkommen > 0)
                dErwerbseinkommen += (double)UeJahresnettoeinkommen / 12;

            return dErwerbseinkommen;
        }

        /// <summary>
        /// Berechnet das Zusatzeinkommen
        /// </summary>
        /// <returns></returns>
        private double GetZusatzEinkommen()
        {
            return m_antragstellerEinkommenList.GetZusatzEinkommenBetrag();
        }

        /// <summary>
        /// Berechnet das Erwerbseinkommen der Unterstützungspersonen
        /// </summary>
        /// <returns></returns>
        private double GetErwerbseinkommenUePersonen()
        {
            return m_uePersonList.GetErwerbseinkommenBetrag();
        }

        /// <summary>
        /// Berechnet das Zusatzeinkommen der Unterstützungspersonen
        /// </summary>
        /// <returns></returns>
        private double GetZusatzEinkommenUePersonen()
        {
            return m_uePersonList.GetZusatzEinkommenBetrag();
        }

        /// <summary>
        /// Berechnet die bedarfsabhängige Leistung
        /// </summary>
        /// <returns></returns>
        private double GetBedarfsabhaengigeLeistung()
        {
            return m_shZusatzeinkommenList.GetBedarfsabhaengigeLeistung();
        }

        /// <summary>
        /// Berechnet das 'Andere Einkommen'
        /// </summary>
        /// <returns></returns>
        private double GetAnderesEinkommen()
        {
            return m_shZusatzeinkommenList.GetAnderesEinkommen();
        }

        /// <summary>
        /// Berechnet den Nettobedarf (Bruttobedarf abzüglich des zu berücksichtigenden Einkommens).
        /// </summary>
        /// <returns></returns>
        public double CalcNettobedarf()
        {
            double dEinkommen = GetEinkommenUeTotal();
            // The net need is the gross need after sanctions, minus counted income. It is not
            // clamped at zero. Example: need 3000, sanctions 200, income 3500 gives −700, meaning
            // income exceeds need.
            return CalcBruttoBedarf() - dEinkommen;
        }

        /// <summary>
        /// Berechnet den Bruttobedarf abzüglich der Sanktionen.
        /// </summary>
        /// <returns></returns>
        public double CalcBruttoBedarf()
        {
            double dBedarf = m_shBedarfList.GetBedarf();
            double dSanktionen = m_shBedarfList.GetSanktionen();
            // Sanctions reduce the gross need before any income is subtracted. Example: 3000 − 200
            // = 2800.
            return dBedarf - dSanktionen;
        }

        /// <summary>
        /// Ermittelt das Total zu berücksichtigende Einkommen.
        /// </summary>
        /// <returns></returns>
        public double GetEinkommenUeTotal(bool? bSKOS = null)
        {

            // Total counted income is the sum of applicant earned income per month, applicant
            // additional income, earned and additional income of the supported persons,
            // means-tested benefits and other income, minus the EFB total. Example: 2000 + 300 +
            // 500 + 0 + 100 + 0 − 400 = 2500. When no EFB applies, the subtraction is 0.
            return GetErwerbseinkommenProMonat() +
                    GetZusatzEinkommen() +
                    GetErwerbseinkommenUePersonen() +
                    GetZusatzEinkommenUePersonen() +
                    GetBedarfsabhaengigeLeistung() +
                    GetAnderesEinkommen() -
                    GetTotalEFB(bSKOS);
        }

        /// <summary>
        /// Ermittelt den Total der zu berücksichtigenden EFB.
        /// </summary>
        /// <returns></returns>
        public double GetTotalEFB(bool? bSKOS = null)
        {
            double dEFB = 0;
            // The EFB is deducted only when the caller passes true, or when the caller passes null
            // and the dossier flag BerSkos2005 is 1. Passing false always suppresses it, whatever
            // the flag says.
            if ((bSKOS == null && BerSkos2005 == 1) || bSKOS == true)
            {
                dEFB = m_antragstellerBedarfList.GetEFB();
                dEFB += m_uePersonList.GetEFB();
            }
            return dEFB;
        }

        public double GetTotalEFB_SSR()
        {
            // These Jura totals combine the applicant Jura list with the supported persons. They
            // return the list results, so they make sense only in the Jura variant.
            return m_antragstellerBedarfListJura.GetEFB() + m_uePersonList.GetEFB_SSR();
        }

        public double GetTotalMIZ_SSR()
        {
            return m_antragstellerBedarfListJura.GetMIZ() + m_uePersonList.GetMIZ_SSR();
        }

        public double GetTotalIZU_SSR()
        {
            return m_antragstellerBedarfListJura.GetIZU() + m_uePersonList.GetIZU_SSR();
        }

        public HhPerson AddHhPerson()
        {
            HhPerson person = null;

            // A new dossier has no id yet, so the person is created with a null dossier id and is
            // keyed only when the dossier is inserted.
            if (IsNew)
            {
                person = m_hhPersonList.AddHhPerson(DbRow.DbObjectFactory, IsNew, null, Version);
            }
            else
            {
               person = m_hhPersonList.AddHhPerson(DbRow.DbObjectFactory, IsNew, ShDossierId, Version); 
            } 
            return person;
        }

        public UePersonEx AddUePersonEx()
        {
            UePersonEx person = null;

            if (IsNew)
            {
                // Persons added to a new dossier get a null dossier id, and OnUePersonAdded is
                // passed in so that subscribers hear of each addition.
                person = m_uePersonList.AddUePerson(DbRow.DbObjectFactory, IsNew, null, Version, OnUePersonAdded, IsJuraVersion);
            }
            else
            {
                person = m_uePersonList.AddUePerson(DbRow.DbObjectFactory, IsNew, ShDossierId, Version, OnUePersonAdded, IsJuraVersion);
            };
            return person;
        }

        #endregion

        #endregion

        #region propery

        public bool IsJuraVersion { get; set; }
        public Adresse Adresse { get { return m_adresse; } }
        public Antragsteller Antragsteller { get { return m_antragsteller; } }
        public AntragstellerAlbv AntragstellerAlbv { get { return m_antragstellerAlbv; } }
        public AntragstellerBedarfList AntragstellerBedarfList { get { return m_antragstellerBedarfList; } set { m_antragstellerBedarfList = value; } }
        public AntragstellerBedarfListJura AntragstellerBedarfListJura { get { return m_antragstellerBedarfListJura; } set { m_antragstellerBedarfListJura = value; } }
        public AntragstellerEinkommenList AntragstellerEinkommenList { get { return m_antragstellerEinkommenList; } set { m_antragstellerEinkommenList = value; } }
        public AntragstellerErwerbsitList AntragstellerErwerbsitList { get { return m_antragstellerErwerbsitList; } }
        public ShAuszahlungMonatList AuszahlungMonatList { get { return m_auszahlungMonatList; } set { m_auszahlungMonatList = value; } }
        public ShAusgabeList ShAusgabeList { get { return m_shAusgabeList; } set { m_shAusgabeList = value; } }
        public ShBedarfList ShBedarfList { get { return m_shBedarfList; } }
        public ShDossierZusatzfeldList ShDossierZusatzfeldList { get { return m_shDossierZusatzfeldList; } set { m_shDossierZusatzfeldList = value; } }
        public ShDossierZusatzfeldListJura ShDossierZusatzfeldListJura { get { return m_shDossierZusatzfeldListJura; } set { m_shDossierZusatzfeldListJura = value; } }
        public ShMassnahmeList ShMassnahmeList { get { return m_shMassnahmeList; } set { m_shMassnahmeList = value; } }
        public ShMerkmalList ShMerkmalList { get { return m_shMerkmalList; } set { m_shMerkmalList = value; } }
        public ShWbslEinkommenList ShWbslEinkommenList { get { return m_shWbslEinkommenList; } set { m_shWbslEinkommenList = value; } }
        public ShZusatzeinkommenList ShZusatzeinkommenList { get { return m_shZusatzeinkommenList; } set { m_shZusatzeinkommenList = value; } }
        public HhPersonList HhPersonList { get { return m_hhPersonList; } }
        public UePersonList UePersonList { get { return m_uePersonList; } }
        public NotizList NotizList { get { return m_notizList; } }
        public ShDossierPlausiList ShDossierPlausiList { get { return m_shDossierPlausiList; } }
        public ShDossierTerminList ShDossierTerminList { get { return m_shDossierTerminList; } }

        // Ease hello-world development by passing DbRow record dictionaries instead of full-featured Entities.
        public Dictionary<int, CDbRow> AntragstellerBedarfeDbRow
        {
            // These expose the list's internal row dictionary directly. Replacing it swaps the
            // rows that Save will write.
            get { return m_antragstellerBedarfList.DbRow; }
            set { m_antragstellerBedarfList.DbRow = value; }
        }

        public Dictionary<int, CDbRow> AntragstellerBedarfeJuraDbRow
        {
            get { return m_antragstellerBedarfListJura.DbRow; }
            set { m_antragstellerBedarfListJura.DbRow = value; }
        }
        // Ease hello-world development by passing DbRow record dictionaries instead of full-featured Entities.
        public Dictionary<int, CDbRow> AntragstellerEinkommenDbRow
        {
            get { return m_antragstellerEinkommenList.DbRow; }
            set { m_antragstellerEinkommenList.DbRow = value; }
        }

        public Dictionary<int, CDbRow> AntragstellerErwerbsiteDbRow
        {
            get { return m_antragstellerErwerbsitList.DbRow; }
        }

        public Dictionary<int, CDbRow> AuszahlungMonateDbRow
        {
            get { return m_auszahlungMonatList.DbRow; }
        }

        // Ease hello-world development by passing DbRow record dictionaries instead of full-featured Entities.
        public Dictionary<int, CDbRow> ShAusgabenDbRow
        {
            get { return m_shAusgabeList.DbRow; }
            set { m_shAusgabeList.DbRow = value; }
        }

        public Dictionary<int, CDbRow> ShBedarfeDbRow
        {
            get { return m_shBedarfList.DbRow; }
        }

        // Ease hello-world development by passing DbRow record dictionaries instead of full-featured Entities.
        public Dictionary<int, CDbRow> ShDossierZusatzfeldDbRow
        {
            get { return m_shDossierZusatzfeldList.DbRow; }
            set { m_shDossierZusatzfeldList.DbRow = value; }
        }

        public Dictionary<int, CDbRow> ShDossierZusatzfeldJuraDbRow
        {
            get { return m_shDossierZusatzfeldListJura.DbRow; }
            set { m_shDossierZusatzfeldListJura.DbRow = value; }
        }

        // Ease hello-world development by passing DbRow record dictionaries instead of full-featured Entities.
        public Dictionary<int, CDbRow> ShMassnahmeDbRow
        {
            get { return m_shMassnahmeList.DbRow; }
            set { m_shMassnahmeList.DbRow = value; }
        }

        // Ease hello-world development by passing DbRow record dictionaries instead of full-featured Entities.
        public Dictionary<int, CDbRow> ShMerkmalDbRow
        {
            get { return m_shMerkmalList.DbRow; }
            set { m_shMerkmalList.DbRow = value; }
        }

        // Ease hello-world development by passing DbRow record dictionaries instead of full-featured Entities.
        public Dictionary<int, CDbRow> ShWbslEinkommenDbRow
        {
            get { return m_shWbslEinkommenList.DbRow; }
            set { m_shWbslEinkommenList.DbRow = value; }
        }

        // Ease hello-world development by passing DbRow record dictionaries instead of full-featured Entities.
        public Dictionary<int, CDbRow> ShZusatzeinkommenDbRow
        {
            get { return m_shZusatzeinkommenList.DbRow; }
            set { m_shZusatzeinkommenList.DbRow = value; }
        }

        public double TotalBetragEinkommenUE
        {
            get { return m_dTotalBetragEinkommenUE; }
            // Each of these three setters raises the same TotalEinkommenBetragChanged event,
            // carrying only the new value. Subscribers therefore cannot tell which total changed.
            set
            {
                m_dTotalBetragEinkommenUE = value;
                // raise the event in the parent form
                OnTotalEinkommenBetragChanged(new TotalEinkommenChangedEventArgs(value));
            }
        }

        public double TotalBetragEinkommenAntragsteller
        {
            get { return m_dTotalBetragEinkommenAntragsteller; }
            set
            {
                m_dTotalBetragEinkommenAntragsteller = value;
                // raise the event in the parent form
                OnTotalEinkommenBetragChanged(new TotalEinkommenChangedEventArgs(value));
            }
        }

        public double TotalBetragVermoegen
        {
            get { return m_dTotalBetragVermoegen; }
            set
            {
                m_dTotalBetragVermoegen = value;
                // raise the event in the parent form
                OnTotalEinkommenBetragChanged(new TotalEinkommenChangedEventArgs(value));
            }
        }

        /// <summary>
        /// Entry point for Erhebungsjahr modification
        /// hint: we do not want to change the DbRow.DbObjectFactory of the ShDossierEx
        /// therefore the hard invocation of the event handler
        /// </summary>
        #region new Jahr
        public new int? Jahr
        {
            get { return base.Jahr; }
            // The base value is set before the event fires, so handlers read the new year. The
            // event is raised with null EventArgs.
            set
            {
                base.Jahr = value;
                if (ErhebungsjahrChanged != null)
                    ErhebungsjahrChanged(this, null);
            }
        }
        #endregion

        #endregion

        #region event

        public event EventHandler<AntragstellerChangedEventArgs> AntragstellerUpdated;

        public event EventHandler<HhPersonChangedEventArgs> HhPersonUpdated;

        public event EventHandler HhPersonDeleted;

        public event EventHandler UePersonAdded;
        public event EventHandler<UePersonChangedEventArgs> UePersonUpdated;
        public event EventHandler UePersonDeleted;
        public event EventHandler EinkommenBetragChanged;
        public event EventHandler<ShAuszahlungMonatChangedEventArgs> ShAuszahlungMonatChanged;
        public event EventHandler<TotalEinkommenChangedEventArgs> TotalEinkommenBetragChanged;

        public event EventHandler ErhebungsjahrChanged;
        #endregion
    }
    #endregion
}
