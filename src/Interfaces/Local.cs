/*
 * Defines the section ids and the record locking states used by the services.
 */
using SOSTAT.Services.PlausexCentral;

namespace SOSTAT.Services.Interfaces
{
    /// <summary>
    /// Values are explicit and have gaps (2, 9, 15, 19 and 24 are unused), so a section is
    /// identified by its number, not its position; 100 to 102 and 201 to 204 form separate blocks.
    /// </summary>
    public enum SectionID
    {
        IdAntragsteller = 1,
        DemoAntragsteller = 3,
        WeitereMitgliederUE = 4,
        WeitereMitgliederHH = 5,
        Wohnsituation = 6,
        ArbeitAusbildung = 7,
        Gesundheit = 8,
        EinnahmenUE = 10,
        EinnahmenAntragsteller = 11,
        EinnahmenMitgliederUE = 12,
        Vermoegen = 13,
        Belastungen = 14,
        FinanzArbeitFamilie = 16,
        GesundheitWohnen = 17,
        SozialesStationaereEinrichtung = 18,
        Budget = 20,
        VerwaltungLeistungen = 21,
        VerwaltungLeistungenAlbv = 22,
        VerwaltungLeistungenZlZh = 23,
        ZusatzfragenKtZhMerkmaleSeite1 = 25,
        ZusatzfragenKtZhMerkmaleSeite2 = 26,
        ZusatzfragenKtZhMerkmaleSeite3 = 27,
        ZusatzfragenKtZhMerkmaleSeite4 = 28,
        BudgetIntegrationsBemühungen = 100,
        BudgetIntegrationszulagenDetaillierung = 101,
        BudgetIntegrationszulagenDetaillierungBetrag = 102,
        InfoDossierJura = 201,
        MesuresInsertionJura=202,
        BudgetJura=203,
        ModalitesJura=204
    }

    /// <summary>
    /// The int values are explicit, so NoLock (0) is also the default of an unset field.
    /// </summary>
    public enum LockingState : int {
        NoLock = 0,
        LockOwner = 1,
        Locked = 2
    }
}
