/*
 * Converts SOSTAT dossier entities into the import model of the dossiers/15 XML format, and
 * handles that XML around a transfer. TransferToRequestModel fills one dossiersDossier per source
 * dossier. CopyProperties first fills each target object by matching its public property names
 * against the entity's database row. The TransformValues and TransformationValues methods then
 * overwrite fields that need lookups, codes or defaults, and CopyArray repeats the row copy for
 * each child list. CreateDossierXml serializes the filled model, ValidateWithErrors checks XML
 * against a schema, and EncodeDossierXml and DecodeDossierXml swap the dossiers root for a base64
 * wrapper and back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Text;
using System.Xml;
using SOSTAT.Entities.Model;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Schema;
using Concevis.Data.Common;
using System.Data;
using System.Data.SqlClient;
using SOSTAT.Services.Utils;

namespace SOSTAT.Services.PlausexCentral
{
    /// <summary>
    /// Holds only static extension and helper methods and keeps no state, so calls can run in any
    /// order apart from the fill-then-serialize order that the methods below need.
    /// </summary>
    public static class Extensions
    {
        #region CheckDataRequestModel
        /// <summary>
        /// Serialize CheckDataRequestModel into xml.
        /// </summary>
        /// <param name="source">CheckDataRequestModel</param>
        /// <returns>XML-Document as string</returns>
        public static string CreateDossierXml(this CheckDataRequestModel source)
        {
            // The root attribute makes the serializer write the model as a "dossiers" element in
            // the dossiers/15 namespace instead of an element named after the class.
            // ValidateWithErrors and EncodeDossierXml look for the root under that same namespace.
            XmlRootAttribute xRoot = new XmlRootAttribute("dossiers");
            xRoot.Namespace = "http://xmlns.sasta.ch/dossiers/15";
            xRoot.ElementName = "dossiers";
            XmlSerializer ser = new XmlSerializer(typeof(CheckDataRequestModel), xRoot);

            // Stays the empty string if nothing gets written; otherwise it takes the
            // StringWriter's text right after Serialize returns, with the indentation requested in
            // the settings.
            string xmlFilestring = "";
            using (StringWriter sw = new StringWriter())
            {
                XmlWriterSettings xmlWSettings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
                using (XmlWriter xmlWriter = XmlWriter.Create(sw, xmlWSettings))
                {
                    ser.Serialize(xmlWriter, source);
                    xmlFilestring = sw.ToString();
                }
            }
            return xmlFilestring;
        }

        /// <summary>
        /// Transfer Sostat-Entities to Model for XML-Export.
        /// </summary>
        /// <param name="target">CheckDataRequestModel</param>
        /// <param name="dossiers">List<ShDossierEx></param>
        /// <param name="nSpracheId">1 = german, 2 = french, 3 = italian</param>
        /// <param name="dbObjectFactory">Database object factory</param>
        public static void TransferToRequestModel(this CheckDataRequestModel target, List<ShDossierEx> dossiers, int nSpracheId, CDbObjectFactory dbObjectFactory)
        {
            // Index into target.Dossiers. It rises by one per source dossier, so output slot i
            // holds the i-th dossier of the input list in the same order.
            int nCount = 0;

            // The array is sized to the input list, so an empty list yields an empty array rather
            // than null. Any earlier contents of target.Dossiers are replaced.
            target.Dossiers = new SHSDossierImportServices.ImportModel2.dossiersDossier[dossiers.Count];
            foreach (ShDossierEx dossier in dossiers)
            {

                target.Dossiers[nCount] = new SHSDossierImportServices.ImportModel2.dossiersDossier();
                SHSDossierImportServices.ImportModel2.dossiersDossier dossiersDossier = target.Dossiers[nCount];
                // Order matters: the generic row copy runs first, and TransformValues then
                // overwrites the fields that need defaults or formatting. Swapping the two calls
                // would let the raw row values win.
                dossier.CopyProperties(dossiersDossier);

                #region TransformationValues
                dossier.TransformValues(dossiersDossier, nSpracheId, dbObjectFactory);
                #endregion

                // Antragsteller
                dossier.Antragsteller.CopyProperties(dossiersDossier.antragsteller);
                #region TransformationValues
                // Runs after the row copy for the same reason as the dossier itself: lookup codes,
                // GUIDs and commune ids replace whatever the raw copy put into these fields.
                dossier.Antragsteller.TransformationValues(dossiersDossier.antragsteller, nSpracheId, dbObjectFactory);
                #endregion

                // AntragstellerEinkommenAlbv
                dossier.AntragstellerAlbv.CopyProperties(dossiersDossier.antragsteller.antragsteller_albv);

                // AntragstellerBedarfList
                if (dossier.AntragstellerBedarfList.AntragstellerBedarf != null && dossier.AntragstellerBedarfList.AntragstellerBedarf.Count() > 0)
                {
                    // Each child list follows the same pattern: it is skipped when null or empty,
                    // leaving the target field as it was. Otherwise a typed array of the exact
                    // source length is allocated, so CopyArray's length check passes, and each
                    // element is filled from its source row.
                    dossiersDossier.antragsteller.antragsteller_bedarf = new SHSDossierImportServices.ImportModel2.dossiersDossierAntragstellerBedarf[dossier.AntragstellerBedarfList.AntragstellerBedarf.Count()];
                    CopyArray(dossier.AntragstellerBedarfList.AntragstellerBedarf, dossiersDossier.antragsteller.antragsteller_bedarf, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierAntragstellerBedarf));
                }

                // AntragstellerEinkommenList
                if (dossier.AntragstellerEinkommenList.AntragstellerEinkommen != null && dossier.AntragstellerEinkommenList.AntragstellerEinkommen.Count() > 0)
                {
                    dossiersDossier.antragsteller.antragsteller_einkommen = new SHSDossierImportServices.ImportModel2.dossiersDossierAntragstellerEinkommen[dossier.AntragstellerEinkommenList.AntragstellerEinkommen.Count()];
                    CopyArray(dossier.AntragstellerEinkommenList.AntragstellerEinkommen, dossiersDossier.antragsteller.antragsteller_einkommen, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierAntragstellerEinkommen));

                    // After the copy, only the first income entry with einkommensart_id "1" and
                    // b_in_abklaerung "0" gets its flag blanked to an empty string. Any later
                    // matching entries keep "0".
                    SHSDossierImportServices.ImportModel2.dossiersDossierAntragstellerEinkommen e = dossiersDossier.antragsteller.antragsteller_einkommen.Where(ek =>
                     ek.einkommensart_id == "1" && ek.b_in_abklaerung == "0").FirstOrDefault();
                    if (e != null)
                    {
                        e.b_in_abklaerung = "";
                    }
                }

                // AntragstellerErwerbsitList
                if (dossier.AntragstellerErwerbsitList.AntragstellerErwerbsituation != null && dossier.AntragstellerErwerbsitList.AntragstellerErwerbsituation.Count() > 0)
                {
                    dossiersDossier.antragsteller.antragsteller_erwerbsituation = new SHSDossierImportServices.ImportModel2.dossiersDossierAntragstellerErwerbsituation[dossier.AntragstellerErwerbsitList.AntragstellerErwerbsituation.Count()];
                    CopyArray(dossier.AntragstellerErwerbsitList.AntragstellerErwerbsituation, dossiersDossier.antragsteller.antragsteller_erwerbsituation, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierAntragstellerErwerbsituation));
                }

                // AuszahlungMonatList
                if (dossier.AuszahlungMonatList.ShAuszahlungMonat != null && dossier.AuszahlungMonatList.ShAuszahlungMonat.Count() > 0)
                {
                    dossiersDossier.sh_auszahlung = new SHSDossierImportServices.ImportModel2.dossiersDossierMonat[dossier.AuszahlungMonatList.ShAuszahlungMonat.Count()];
                    CopyArray(dossier.AuszahlungMonatList.ShAuszahlungMonat, dossiersDossier.sh_auszahlung, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierMonat));
                }

                // ShAusgabeList
                if (dossier.ShAusgabeList.ShAusgabe != null && dossier.ShAusgabeList.ShAusgabe.Count() > 0)
                {
                    dossiersDossier.sh_ausgabe = new SHSDossierImportServices.ImportModel2.dossiersDossierAusgabe[dossier.ShAusgabeList.ShAusgabe.Count()];
                    CopyArray(dossier.ShAusgabeList.ShAusgabe, dossiersDossier.sh_ausgabe, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierAusgabe));
                }

                // ShBedarfList
                if (dossier.ShBedarfList.ShBedarf != null && dossier.ShBedarfList.ShBedarf.Count() > 0)
                {
                    dossiersDossier.sh_bedarf = new SHSDossierImportServices.ImportModel2.dossiersDossierBedarf[dossier.ShBedarfList.ShBedarf.Count()];
                    CopyArray(dossier.ShBedarfList.ShBedarf, dossiersDossier.sh_bedarf, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierBedarf));
                }

                // ShZusatzeinkommenList
                if (dossier.ShZusatzeinkommenList.ShZusatzeinkommen != null && dossier.ShZusatzeinkommenList.ShZusatzeinkommen.Count() > 0)
                {
                    dossiersDossier.sh_zusatzeinkommen = new SHSDossierImportServices.ImportModel2.dossiersDossierSh_einkommen[dossier.ShZusatzeinkommenList.ShZusatzeinkommen.Count()];
                    CopyArray(dossier.ShZusatzeinkommenList.ShZusatzeinkommen, dossiersDossier.sh_zusatzeinkommen, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierSh_einkommen));
                }

                // ShMassnahmeList
                if (dossier.ShMassnahmeList.ShMassnahme != null && dossier.ShMassnahmeList.ShMassnahme.Count() > 0)
                {
                    // Entries flagged Deleted are dropped first, and the target array is sized to
                    // the remaining count. If every entry is deleted, sh_massnahme is left
                    // untouched instead of becoming an empty array.
                    IEnumerable<ShMassnahme> shMassnahmeList = (dossier.ShMassnahmeList.ShMassnahme).Where(m => !m.Deleted);
                    if (shMassnahmeList.Count() > 0)
                    {
                        dossiersDossier.sh_massnahme = new SHSDossierImportServices.ImportModel2.dossiersDossierMassnahme[shMassnahmeList.Count()];
                        CopyArray(shMassnahmeList.ToArray(), dossiersDossier.sh_massnahme, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierMassnahme));

                        // Select is lazy, so the ToList call is what actually runs the lambda. It
                        // sets wert to "1" on every copied measure, and the list itself is
                        // discarded.
                        dossiersDossier.sh_massnahme.Select(m => { m.wert = "1"; return m; }).ToList();

                    }
                }

                // ShWbslEinkommenList
                if (dossier.ShWbslEinkommenList.ShWbslEinkommen != null && dossier.ShWbslEinkommenList.ShWbslEinkommen.Count() > 0)
                {
                    dossiersDossier.sh_wbsl_einkommen = new SHSDossierImportServices.ImportModel2.dossiersDossierSh_einkommen1[dossier.ShWbslEinkommenList.ShWbslEinkommen.Count()];
                    CopyArray(dossier.ShWbslEinkommenList.ShWbslEinkommen, dossiersDossier.sh_wbsl_einkommen, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierSh_einkommen1));
                }

                // UePersonList
                if (dossier.UePersonList != null && dossier.UePersonList.Count() > 0)
                {
                    // Materialized once so that the index nUe addresses the same person in the
                    // source array and in the target array that CopyArray has just filled.
                    UePersonEx[] uePersonList = dossier.UePersonList.ToArray();
                    dossiersDossier.ue = new SHSDossierImportServices.ImportModel2.dossiersDossierUe_person[dossier.UePersonList.Count()];
                    CopyArray(uePersonList, dossiersDossier.ue, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierUe_person));

                    for (int nUe = 0; nUe < dossier.UePersonList.Count(); nUe++)
                    {
                        #region TransformationValues
                        // Must run after CopyArray, because it writes into
                        // dossiersDossier.ue[nUe], which only exists once CopyArray has created
                        // it, and it overrides fields from the row copy.
                        uePersonList[nUe].TransformationValues(dossiersDossier.ue[nUe], nSpracheId, dbObjectFactory);
                        #endregion

                        // UePersonAlbv
                        if (uePersonList[nUe].UePersonAlbv != null)
                        {
                            // A fresh object is created before copying because CopyProperties
                            // throws when its destination is null. If the person has no Albv
                            // record, ue_person_albv is not set here.
                            dossiersDossier.ue[nUe].ue_person_albv = new SHSDossierImportServices.ImportModel2.dossiersDossierUe_personUe_person_albv();
                            uePersonList[nUe].UePersonAlbv.CopyProperties(dossiersDossier.ue[nUe].ue_person_albv);
                        }
                        // UePersonErwerbsitList
                        if (uePersonList[nUe].UePersonErwerbsite != null && uePersonList[nUe].UePersonErwerbsite.Count() > 0)
                        {
                            dossiersDossier.ue[nUe].ue_person_erwerbsituation = new SHSDossierImportServices.ImportModel2.dossiersDossierUe_personErwerbsituation[uePersonList[nUe].UePersonErwerbsite.Count()];
                            CopyArray(uePersonList[nUe].UePersonErwerbsite, dossiersDossier.ue[nUe].ue_person_erwerbsituation, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierUe_personErwerbsituation));
                        }
                        // UePersonBedarfList
                        if (uePersonList[nUe].UePersonBedarf != null && uePersonList[nUe].UePersonBedarf.Count() > 0)
                        {
                            dossiersDossier.ue[nUe].ue_person_bedarf = new SHSDossierImportServices.ImportModel2.dossiersDossierUe_personBedarf[uePersonList[nUe].UePersonBedarf.Count()];
                            CopyArray(uePersonList[nUe].UePersonBedarf, dossiersDossier.ue[nUe].ue_person_bedarf, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierUe_personBedarf));
                        }
                        // UePersonEinkommenList
                        if (uePersonList[nUe].UePersonEinkommen != null && uePersonList[nUe].UePersonEinkommen.Count() > 0)
                        {
                            dossiersDossier.ue[nUe].ue_person_einkommen = new SHSDossierImportServices.ImportModel2.dossiersDossierUe_personEinkommen[uePersonList[nUe].UePersonEinkommen.Count()];
                            CopyArray(uePersonList[nUe].UePersonEinkommen, dossiersDossier.ue[nUe].ue_person_einkommen, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierUe_personEinkommen));
                        }
                    }
                }

                // HhPersonList
                if (dossier.HhPersonList != null && dossier.HhPersonList.Count() > 0)
                {
                    // Household persons only get the generic row copy; unlike applicants and UE
                    // persons, no value transformation runs on them.
                    HhPerson[] hhPersonList = dossier.HhPersonList.ToArray();
                    dossiersDossier.hh = new SHSDossierImportServices.ImportModel2.dossiersDossierHh_person[dossier.HhPersonList.Count()];
                    CopyArray(hhPersonList, dossiersDossier.hh, typeof(SHSDossierImportServices.ImportModel2.dossiersDossierHh_person));
                }

                // Incremented at the end of each pass, so slot nCount was filled before the index
                // moves on.
                nCount++;

            }

        }

        #endregion

        #region CopyProperties
        /// <summary>
        /// Copy Properties of Source to Destination
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public static void CopyProperties(this SostatEntityBase source, object destination)
        {
            // If any this null throw an exception

            if (source == null || destination == null)
            {
                // A null source or destination stops the whole copy; callers that pass child
                // objects must create them first, as the UePersonAlbv branch does.
                throw new Exception("Source or/and Destination Objects are null");
            }


            // Getting the Types of the objects

            Type typeDest = destination.GetType();



            // Walks every public property of the destination and looks for a value with the same
            // name in the source row. A destination property with no matching column gets the
            // empty string when it accepts strings, and is left alone otherwise.
            foreach (PropertyInfo propdest in typeDest.GetProperties())
            {

                // Reset for each property, so a value from the previous property never leaks into
                // this one.
                string srcvalue = string.Empty;

                try
                {
                    // Tries the bare column name first, then the column name prefixed with the
                    // row's table name and a dot. For example, property "geschlecht" on table
                    // "antragsteller" is also looked up as "antragsteller.geschlecht".
                    if (source.DbRow.ContainsAttribute(propdest.Name))
                    {
                        srcvalue = source.GetDbRowValue(propdest.Name);
                    }
                    else if (source.DbRow.ContainsAttribute(source.DbRow.TableName + "." + propdest.Name))
                    {
                        srcvalue = source.GetDbRowValue(source.DbRow.TableName + "." + propdest.Name);
                    }
                }
                catch (ArgumentException)
                {
                    // An ArgumentException during the lookup skips just this property; the
                    // remaining properties are still copied.
                    continue;

                }

                // Read-only properties, properties with a private setter and properties with a
                // static setter are skipped; only properties with a public instance setter are
                // written.
                if (!propdest.CanWrite) continue;

                if (propdest.GetSetMethod(true) != null && propdest.GetSetMethod(true).IsPrivate) continue;

                // GetSetMethod without arguments returns only a public setter; the private case
                // has already been skipped above.
                if ((propdest.GetSetMethod().Attributes & MethodAttributes.Static) != 0) continue;

                // Copy assignable value

                if (propdest.PropertyType.IsAssignableFrom(srcvalue.GetType()))
                {
                    // srcvalue is always a string, so this branch covers string and object
                    // properties. They receive the text as is, including the empty string when no
                    // column matched.
                    propdest.SetValue(destination, srcvalue, null);
                }
                else
                {

                    // Copy castable value

                    if (srcvalue.Equals(string.Empty)) continue;

                    // For other types the text is converted with Convert.ChangeType, e.g. "42"
                    // becomes 42 for an int property. Text that does not parse, such as "abc" for
                    // an int, makes ChangeType throw, and nothing here catches it.
                    if (CanChangeType(srcvalue, propdest.PropertyType))
                    {
                        propdest.SetValue(destination, Convert.ChangeType(srcvalue, propdest.PropertyType));
                    }

                }
            }
        }

        /// <summary>
        /// Check is there is a possible conversion between 2 types (not necessary guaranteed)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="conversionType"></param>
        /// <returns>Conversion possible true or false</returns>
        public static bool CanChangeType(object value, Type conversionType)
        {
            // Returns true for any non-null value that implements IConvertible when a target type
            // is given. This only says a conversion may be tried, not that it will succeed; a
            // string always passes.
            if (conversionType == null)
            {
                return false;
            }

            // null can't be converted

            if (value == null)
            {
                return false;
            }

            // if you can cast, then you can convert

            if (!(value is IConvertible))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copy array of Source to object
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void CopyArray(SostatEntityBase[] source, object[] target, Type createType)
        {
            // When Array source and target are different size an exceptions is thrown

            if (source.Count() != target.Count() && source.Count() != 0)
            {
                // Lengths must match unless the source is empty. An empty source with a non-empty
                // target passes, and the loop then does nothing, leaving the target's slots as
                // they were.
                throw new IndexOutOfRangeException();
            }

            // Copy array elements of source to target

            for (int i = 0; i < source.Count(); i++)
            {
                // Each slot gets a new instance of createType made with its parameterless
                // constructor. Because the target is usually a typed array passed as object[],
                // createType must be that array's element type or derived from it, or the store
                // throws ArrayTypeMismatchException.
                target[i] = Activator.CreateInstance(createType);
                source[i].CopyProperties(target[i]);
            }
        }

        /// <summary>
        /// Accepts "1" and any casing of "true" as true; every other string gives false. A null
        /// string throws on the Equals call.
        /// </summary>
        public static bool ToBoolean(this string sValue)
        {
            bool bRetVal = false;
            if (sValue.Equals("1") || sValue.ToLower().Equals("true")) bRetVal = true;
            return bRetVal;
        }
        #endregion

        #region XDcocumentValidation
        /// <summary>
        /// Validates the file sFileName, loaded with line info so the reported line and column
        /// point into that file. errors is cleared first, then every validation event appends one
        /// "Line: n Column: m message" line and makes the result false. True means no event was
        /// raised.
        /// </summary>
        public static bool ValidateWithErrors(this XDocument xmlDoc, string sFileName, string sNamespace, string sSchemaLocation, StringBuilder errors)
        {
            XmlSchemaSet xss = new XmlSchemaSet();
            xss.Add(sNamespace, sSchemaLocation);
            // SetLineInfo is what makes LineNumber and LinePosition in the messages meaningful;
            // without it they would not refer to positions in the file.
            XDocument doc = XDocument.Load(sFileName, LoadOptions.SetLineInfo);
            bool bResult = true;
            errors.Clear();
            doc.Validate(xss, (o, e) =>
            {
                errors.AppendLine(string.Format("Line: {0} Column: {1} {2}", e.Exception.LineNumber, e.Exception.LinePosition, e.Exception.Message));
                bResult = false;
            }, true);
            return bResult;
        }
        /// <summary>
        /// Check if the validating of Dossier-XML against SHSDossierImport is ok
        /// </summary>
        /// <param name="xmlDoc">XML-Dossier</param>
        /// <param name="sNamespace">Namespace for validating</param>
        /// <param name="sSchemaLocation">Location with schema definition</param>
        /// <returns></returns>
        public static bool ValidateWithErrors(this XDocument xmlDoc, string sNamespace, string sSchemaLocation, StringBuilder errors)
        {
            // Validates the in-memory document against the schema at sSchemaLocation. The schema
            // is registered under the dossiers/15 namespace that CreateDossierXml writes.
            bool bResult = true;
            errors.Clear();
            XmlSchemaSet xss = new XmlSchemaSet();
            xss.Add("http://xmlns.sasta.ch/dossiers/15", sSchemaLocation);
            // Warnings and errors alike go through this handler, so either one makes the method
            // return false. The text collected in errors is the only record of what failed.
            xmlDoc.Validate(xss, (o, e) =>
                {
                    errors.AppendLine(string.Format("Line: {0} Column: {1} {2}", e.Exception.LineNumber, e.Exception.LinePosition, e.Exception.Message));
                    bResult = false;
                }, true);
            return bResult;
        }
        #endregion

        /// <summary>
        /// Check if file is an envelope file and the reference-Id is correct
        /// </summary>
        /// <param name="s">Absolutepath (as string extension)</param>
        /// <param name="sFileName">Absolutepath</param>
        /// <param name="sMessageId">reference MessageId</param>
        /// <returns></returns>
        public static bool FindEnvelope(this string s, string sFileName, string sMessageId)
        {
            // Returns true only if sFileName deserializes as envelopeType and its
            // referenceMessageId equals sMessageId exactly (case-sensitive). Any exception, such
            // as a missing file or XML that is not an envelope, is swallowed and yields false.
            bool bRetVal = false;
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(envelopeType));
                using (Stream stRead = File.OpenRead(sFileName))
                {
                    envelopeType fileEnvType = (envelopeType)(ser.Deserialize(stRead));
                    if (fileEnvType.referenceMessageId.Equals(sMessageId))
                    {
                        bRetVal = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return bRetVal;
        }

        /// <summary>
        /// Splits a "dossierId_version" text, the form that TransformValues writes into
        /// sh_fremd_id, back into its two numbers.
        /// </summary>
        public static bool SplitShFremdId(this string s, out int nDossierId, out int nVersionId)
        {
            bool bRetVal = false;
            // The -1 defaults survive only when a part is missing, because TryParse writes 0 when
            // it fails. So "12_3" gives 12, 3 and true; "12" gives 12, -1 and false; "x_3" gives
            // 0, 3 and true.
            nDossierId = -1;
            nVersionId = -1;
            string[] shFremdIds = s.Split('_');
            // Split always returns at least one element, so the first part is always parsed; the
            // second exists only when an underscore is present.
            if (shFremdIds.Count() >= 1)
            {
                int.TryParse(shFremdIds[0], out nDossierId);
            }
            if (shFremdIds.Count() >= 2)
            {
                int.TryParse(shFremdIds[1], out nVersionId);
            }
            if (nDossierId != -1 && nVersionId != -1)
            {
                bRetVal = true;
            }
            return bRetVal;
        }

        #region TransformationProcesses
        /// <summary>
        /// Sets defaults and a composite key for the dossier. A missing benefit type becomes the
        /// empty string, and missing household and UE person counts become 1.
        /// </summary>
        public static void TransformValues(this ShDossier source, SHSDossierImportServices.ImportModel2.dossiersDossier target, int nSpracheId, CDbObjectFactory dbObjectFactory)
        {
            target.sh_leistungstyp_id = source.ShLeistungsartId.HasValue ?
                source.ShLeistungsartId.ToString() : string.Empty;
            target.anz_personen_hh = source.AnzPersonenHh.HasValue ?
                source.AnzPersonenHh.ToString() : "1";
            target.anz_personen_ue = source.AnzPersonenUe.HasValue ?
                source.AnzPersonenUe.Value : 1;
            // For example, dossier 123 in version 4 gives "123_4", which SplitShFremdId turns back
            // into 123 and 4.
            target.sh_fremd_id = source.ShDossierId.ToString() + "_" + source.Version.ToString();
        }
        /// <summary>
        /// Replaces raw ids with looked-up codes in the language nSpracheId, resolves the commune
        /// ids and formats the entry dates. Fields whose source value is null keep what the row
        /// copy put in them.
        /// </summary>
        public static void TransformationValues(this Antragsteller source, SHSDossierImportServices.ImportModel2.dossiersDossierAntragsteller target, int nSpracheId, CDbObjectFactory dbObjectFactory)
        {
            int nTemp = 0;
            int nGemId = 0;
            // A new GUID on every call, so exporting the same applicant twice produces two
            // different person_fremd_id values.
            target.person_fremd_id = Guid.NewGuid().ToString();
            if (source.NationalitaetLandId != null)
                target.nationalitaet_land_id =
                    LabelQueryHelper.GetCode("v_land", new CDbValueInt32("", (int)source.NationalitaetLandId), new CDbValueInt32("", nSpracheId), dbObjectFactory);
            if (source.BrancheId != null)
                target.branche_alpha_code_2008 =
                    LabelQueryHelper.GetCode("v_branche", "alpha_code_2008", new CDbValueInt32("", (int)source.BrancheId), new CDbValueInt32("", nSpracheId), dbObjectFactory);
            // Gemeinden
            nGemId = (SOSTAT.Services.Impex.modImpex.ReadGemID(dbObjectFactory, Convert.ToString(source.BuergerGemeindePlzId)));
            // Three outcomes: a parsable id other than 9999 writes the ReadGemID result, or "0"
            // when that is not positive. An id of 9999, or the Ausland flag, writes "9999". An id
            // that does not parse, without the Ausland flag, leaves the copied value unchanged.
            if (Int32.TryParse(Convert.ToString(source.BuergerGemeindeId), out nTemp) && nTemp != 9999)
            {
                // Heimatgemeinde in kt oder Regionales
                if (nGemId > 0)
                {
                    target.buerger_gemeinde_id = nGemId.ToString();
                }
                else
                {
                    target.buerger_gemeinde_id = "0";
                }
            }
            else
            {
                if (source.BuergerGemeindeAusland == true || nTemp == 9999)
                {
                    target.buerger_gemeinde_id = "9999";
                }
            }


            // Wohngemeinde in CH
            nGemId = (SOSTAT.Services.Impex.modImpex.ReadGemID(dbObjectFactory, Convert.ToString(source.ZuzugGemGemeindePlzId)));
            // Same three-way rule as the citizenship commune, applied to the commune of arrival
            // with its own postcode id and Ausland flag.
            if (Int32.TryParse(Convert.ToString(source.ZuzugGemGemeindeId), out nTemp) && nTemp != 9999)
            {
                if (nGemId > 0)
                {
                    target.zuzug_gem_gemeinde_id = nGemId.ToString();
                }
                else
                {
                    target.zuzug_gem_gemeinde_id = "0";
                }
            }
            else
            {
                if (source.ZuzugGemeindeAusland == true || nTemp == 9999)
                {
                    target.zuzug_gem_gemeinde_id = "9999";
                }
            }

            if (source.ZuzugGemLandId != null)
                target.zuzug_gem_land_id =
                    LabelQueryHelper.GetCode("v_land", new CDbValueInt32("", (int)source.ZuzugGemLandId), new CDbValueInt32("", nSpracheId), dbObjectFactory);
            if (source.ZuzugKantLandId != null)
                target.zuzug_kant_land_id =
                    LabelQueryHelper.GetCode("v_kanton_land", new CDbValueInt32("", (int)source.ZuzugKantLandId), new CDbValueInt32("", nSpracheId), dbObjectFactory);

            // These three commune ids are passed through ReadGemID and written as its result, with
            // no 9999 or "0" special-casing.
            if (source.ZvrGemeindeId != null)
                target.zvr_gemeinde_id = SOSTAT.Services.Impex.modImpex.ReadGemID(dbObjectFactory, Convert.ToString(source.ZvrGemeindeId)).ToString();
            if (source.AufGemeindeId != null)
                target.auf_gemeinde_id = SOSTAT.Services.Impex.modImpex.ReadGemID(dbObjectFactory, Convert.ToString(source.AufGemeindeId)).ToString();
            if (source.UstGemeindeId != null)
                target.ust_gemeinde_id = SOSTAT.Services.Impex.modImpex.ReadGemID(dbObjectFactory, Convert.ToString(source.UstGemeindeId)).ToString();
            // && binds tighter than ||, so "1" is written when the person has been in the country
            // since birth or when InChSeitJahr is -11. Otherwise the copied value stays.
            if (source.InChSeitGeburt != null && source.InChSeitGeburt == true
                || source.InChSeitJahr != null && source.InChSeitJahr == -11)
            {
                target.in_ch_seit_jahr = "1";
            }
            if (source.DatInGemeindeSeit.HasValue)
            {
                // Splits the date into a zero-padded "dd.MM" part and a year; for example, day 5
                // of month 3 gives "05.03".
                target.dat_in_gemeinde_seit_tag_monat = source.DatInGemeindeSeit.Value.Day.ToString().PadLeft(2, '0') + "." + source.DatInGemeindeSeit.Value.Month.ToString().PadLeft(2, '0');
                target.dat_in_gemeinde_seit_jahr = source.DatInGemeindeSeit.Value.Year.ToString();
            }
            if (source.DatImKantonSeit.HasValue)
            {
                target.dat_im_kanton_seit_tag_monat = source.DatImKantonSeit.Value.Day.ToString().PadLeft(2, '0') + "." + source.DatImKantonSeit.Value.Month.ToString().PadLeft(2, '0');
                target.dat_im_kanton_seit_jahr = source.DatImKantonSeit.Value.Year.ToString();
            }
        }
        /// <summary>
        /// A reduced version of the applicant transformation: nationality code, a fresh GUID, birth
        /// year as text, and the same -11 rule for in_ch_seit_jahr.
        /// </summary>
        public static void TransformationValues(this UePerson source, SHSDossierImportServices.ImportModel2.dossiersDossierUe_person target, int nSpracheId, CDbObjectFactory dbObjectFactory)
        {
            if (source.NationalitaetLandId != null)
                target.nationalitaet_land_id =
                    LabelQueryHelper.GetCode("v_land", new CDbValueInt32("", (int)source.NationalitaetLandId), new CDbValueInt32("", nSpracheId), dbObjectFactory);
            target.person_fremd_id = Guid.NewGuid().ToString();
            if (source.Geburtsjahr != null)
                target.dat_geburtsjahr = source.Geburtsjahr.ToString();
            if (source.InChSeitJahr != null && source.InChSeitJahr == -11)
            {
                target.in_ch_seit_jahr = "1";
            }
        }

        #endregion

        #region Base64
        /// <summary>
        /// Replaces the namespaced dossiers root with a plain "wrapper" element whose text is the
        /// base64 of the UTF-8 dossiers XML. The document must have that root, or Element returns
        /// null and the Remove call throws.
        /// </summary>
        public static void EncodeDossierXml(this XDocument dossierXml)
        {
            XNamespace ns = "http://xmlns.sasta.ch/dossiers/15";
            XElement dossiersXml = dossierXml.Element(ns + "dossiers");
            // The old root must be removed before AddFirst, because an XDocument holds only one
            // root element. The removed element stays in dossiersXml and is encoded from there.
            dossierXml.Element(ns + "dossiers").Remove();
            dossierXml.AddFirst(new XElement("wrapper"));
            dossierXml.Element("wrapper").SetValue(dossiersXml.Base64Encode());
        }
        /// <summary>
        /// Reverses EncodeDossierXml: it decodes the wrapper's text, parses it back into the
        /// dossiers element, and puts that element back as the root. It expects a "wrapper" root
        /// without a namespace.
        /// </summary>
        public static void DecodeDossierXml(this XDocument dossierXml)
        {
            XElement dossiersXml = XElement.Parse(Base64Decode(dossierXml.Element("wrapper").Value.ToString()));
            dossierXml.Element("wrapper").Remove();
            dossierXml.AddFirst(dossiersXml);
        }
        public static string Base64Encode(this XElement element)
        {
            // Encodes the element's ToString output, which carries its namespace declaration, so
            // decoding and parsing restore the element in its namespace.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(element.ToString()));
        }
        public static string Base64Decode(string base64EncodedData)
        {
            // Text that is not valid base64 makes FromBase64String throw FormatException.
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }
        #endregion

        #region process
        public static string ComputeMessageIdForAsynchronTransfer(this string sMessageId, string sMessagePrefix, bool bTestAdapter)
        {
            // The incoming message id is ignored and rebuilt: prefix, then "x" for the test
            // adapter or "xx" otherwise, then the local time as 14 digits. Two calls within the
            // same second with the same arguments give the same id.
            sMessageId = sMessagePrefix + (bTestAdapter ? "x" : "xx") + DateTime.Now.ToString("ddMMyyyyHHmmss");
            return sMessageId;
        }
        #endregion

    }
}
