/*
 * Defines the kinds of benefit as fixed numeric codes.
 */
using System.Web.Services.Description;
using Concevis.Data.Common;
using Concevis.Data.Common.Entities;
using SOSTAT.Entities;
using SOSTAT.Entities.Model;
using SOSTAT.Entities.SektionMutation;
using SOSTAT.Services.Extensions;
using SOSTAT.Services.Interfaces;
using SOSTAT.Services.PlausexCentral;

namespace SOSTAT.Services.Repository
{
    /// <summary>
    /// Zum Import von CSV-Dateien
    /// </summary>
    public enum eLeistungsart
    {
        /// <summary>
        /// Codes are set explicitly and grouped in blocks with gaps (1 to 5, 10, 20 to 26 without
        /// 22, 30 to 37, 40, 50), so the number carries the meaning and renumbering a member
        /// changes what stored values mean. No member has the value 0, so default(eLeistungsart)
        /// matches no named kind.
        /// </summary>
        RegulärerFallOhneZielvereinbarung = 1,
        RegulärerFallMitZielvereinbarung = 2,
        EinmaligeZahlungMitBudget = 3,
        EinmaligeZahlungOhneBudget = 4,
        BevorschussungALV = 5,
        Beratungsfall = 10,
        ZusatzleistungenZurAHV_IV = 20,
        Arbeitslosenhilfe = 21,
        ElternMutterschaftsbeihilfen = 23,
        Geburtshilfen = 24,
        Alimentenbevorschussung = 25,
        Wohnkostenzuschüsse = 26,
        Gemeindezuschüsse = 30,
        Ergänzungsleistungen = 31,
        ZusatzleistungenZurAltersrenteImKantonZürich = 32,
        ZusatzleistungenZurInvalidenrenteImKantonZürich = 33,
        ZusatzleistungenZurHinterlassenenrenteImKantonZürich = 34,
        KantonaleBeihilfenZurAltersrente = 35,
        KantonaleBeihilfenZurInvalidenrente = 36,
        KantonaleBeihilfenZurHinterlassenenrente = 37,
        WirtschaftlicheSozialhilfeAnFlüchtlinge = 40,
        WirtschaftlicheSozialhilfeAnAsylsuchende = 50
    }
}
