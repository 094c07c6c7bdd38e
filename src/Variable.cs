/*
 * Holds one form field's rules and the input controls that show it in each section, and colours
 * and enables those controls from the field's filter state. SetBackColor is the entry point: it
 * runs the Aktivregel, then turns the FilterValues entry for the current Leistungsfilter into a
 * colour through GetBackColor and FilterValue2Color, which may in turn run the Filterregel. For
 * new records, FilterfarbeAnfangszustand replaces that lookup. Both rules are C# snippets wrapped
 * into a Script class, compiled on first use and cached, then run with the Value of each variable
 * named in their parameter lists, looked up in the shared variableList. The chosen colour then
 * decides Enabled, ReadOnly and whether the control's value is cleared, and TransformFeldnr is a
 * separate static helper that rewrites certain field numbers.
 */
using Concevis.Diagnostics;
using Concevis.Windows.Controls.Db;
using SOSTAT.Services;
using SOSTAT.Services.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SOSTAT.Services.DbControls;

namespace SOSTAT.Services
{
    /// <summary>
    /// The collections start empty, and their setters store the caller's instance by reference
    /// rather than a copy.
    /// </summary>
    public class Variable
    {
        private string m_sVariablenr;
        private string m_sFeldnr;
        private string m_sTabelle;
        private string m_sFeld;
        private string m_sBezeichnung;
        private string m_sAktivregel;
        /// <summary>
        /// Names of the variables whose values are passed to the Aktivregel script as values[0],
        /// values[1] and so on, in this order. Each name must be a key of the variableList given to
        /// SetBackColor, and a tag found in this list makes SetBackColor re-evaluate this field.
        /// </summary>
        private List<string> m_slAktivParameterList = new List<string>();
        /// <summary>
        /// Handed to EmbeddedScripting.CompileCode together with the Feldnr plus "_aktiv" name when
        /// the Aktivregel is compiled.
        /// </summary>
        private DateTime m_dtAktivDat;
        /// <summary>
        /// Cached result of CompileScript for the Aktivregel. It stays null until the first
        /// successful compile, so a failed compile is retried on the next evaluation; once set, it
        /// is kept even if Aktivregel is later assigned new text.
        /// </summary>
        private Assembly m_AktivregelAssembly;
        private string m_sFilterregel;
        /// <summary>
        /// Same role as the Aktivregel parameter list, but for the Filterregel script.
        /// </summary>
        private List<string> m_slFilterParameterList = new List<string>();
        private DateTime m_dtFilterDat;
        /// <summary>
        /// Filterregel counterpart of m_AktivregelAssembly, with the same caching and retry
        /// behaviour.
        /// </summary>
        private Assembly m_FilterregelAssembly;
        /// <summary>
        /// Maps a Leistungsfilter number to this field's FilterValue; a number with no entry gives
        /// the blank colour and a trace line in GetBackColor.
        /// </summary>
        private Dictionary<int, FilterValue> m_FilterValues = new Dictionary<int, FilterValue>();
        /// <summary>
        /// One entry per section showing this field; Value and SetBackColor both walk it in list
        /// order.
        /// </summary>
        private List<SectionDbControl> m_SectionDbControlList = new List<SectionDbControl>();
        /// <summary>
        /// When set, replaces the Leistungsfilter lookup for new records in SetBackColor; null
        /// means no replacement.
        /// </summary>
        private FilterValue? m_eFilterfarbeAnfangszustand;

        /// <summary>
        /// SetBackColor decides Enabled, ReadOnly and value clearing by comparing the chosen colour
        /// to these fields with ==. The suppress, disabled and calculated colours must therefore
        /// stay distinct from each other and from the rest, or their behaviours merge.
        /// </summary>
        private Color cOptionalColor = Color.FromArgb(0xFF, 0xFF, 0xc0);
        private Color cMandatoryColor = Color.FromArgb(0xFF, 0x69, 0x69);
        private Color cCalculatedColor = Color.Cyan;
        private Color cSuppressColor = Color.FromKnownColor(KnownColor.ControlLight);
        private Color cDisabledColor = Color.FromKnownColor(KnownColor.Control);
        private Color cBlankColor = Color.FromArgb(0xFF, 0xFF, 0xFF);
        /// <summary>
        /// Used when a combined FilterValue needs the Filterregel but gets no result from it. None
        /// of these equals the suppress, disabled or calculated colour, so FilterValue2Color
        /// applies them only to an empty control.
        /// </summary>
        private Color cRegelMissingColorRotGelb = Color.DarkOliveGreen;
        private Color cRegelMissingColorRotGrau = Color.DarkOliveGreen;
        private Color cRegelMissingColorGelbGrau = Color.DarkOliveGreen;
        private Color cRegelMissingColorTuerkisGrau = Color.DarkOliveGreen;


        /// <summary>
        /// rot, gelb and grau map straight to the mandatory, optional and suppress colours. The
        /// four combined values choose between two colours by the Filterregel result, as coded in
        /// FilterValue2Color.
        /// </summary>
        public enum FilterValue
        {
            rot = 0,
            gelb = 1,
            grau = 2,
            rotgelb = 3,
            rotgrau = 4,
            gelbgrau = 5,
            tuerkisgrau = 6
        }

        public String Variablenr
        {
            get { return m_sVariablenr; }
            set { m_sVariablenr = value; }
        }

        public string Feldnr
        {
            get { return m_sFeldnr; }
            set { m_sFeldnr = value; }
        }

        public string Tabelle
        {
            get { return m_sTabelle; }
            set { m_sTabelle = value; }
        }

        public string Feld
        {
            get { return m_sFeld; }
            set { m_sFeld = value; }
        }

        public string Bezeichnung
        {
            get { return m_sBezeichnung; }
            set { m_sBezeichnung = value; }
        }

        public string Aktivregel
        {
            get { return m_sAktivregel; }
            set { m_sAktivregel = value; }
        }

        public List<string> AktivParameterList
        {
            get { return m_slAktivParameterList; }
            set { m_slAktivParameterList = value; }
        }

        public DateTime AktivDat
        {
            get { return m_dtAktivDat; }
            set { m_dtAktivDat = value; }
        }

        public string Filterregel
        {
            get { return m_sFilterregel; }
            set { m_sFilterregel = value; }
        }

        public List<string> FilterParameterList
        {
            get { return m_slFilterParameterList; }
            set { m_slFilterParameterList = value; }
        }

        public DateTime FilterDat
        {
            get { return m_dtFilterDat; }
            set { m_dtFilterDat = value; }
        }

        public Dictionary<int, FilterValue> FilterValues
        {
            get { return m_FilterValues; }
            set { m_FilterValues = value; }
        }

        public List<SectionDbControl> SectionDbControlList
        {
            get { return m_SectionDbControlList; }
            set { m_SectionDbControlList = value; }
        }

        /// <summary>
        /// Returns the first non-empty CurrentValueAsString across the sections in list order, or
        /// the empty string when every control is empty or there are none. For example, sections
        /// holding "", "7" and "9" give "7". This is the value rule scripts receive for a
        /// parameter.
        /// </summary>
        public String Value
        {
            get
            {
                string sValue = String.Empty;

                foreach (SectionDbControl secDbControl in m_SectionDbControlList)
                {
                    if (secDbControl.DbControl.CurrentValueAsString != String.Empty)
                    {
                        sValue = secDbControl.DbControl.CurrentValueAsString;
                        break;
                    }
                }

                return sValue;
            }
        }

        public FilterValue? FilterfarbeAnfangszustand
        {
            get { return m_eFilterfarbeAnfangszustand; }
            set { m_eFilterfarbeAnfangszustand = value; }
        }

        /// <summary>
        /// Colours every control of this field that sits in an active section and takes user input.
        /// sTag names what changed: empty or V01.00 re-evaluates everything, and a tag in either
        /// parameter list re-runs the rules. Otherwise only a control whose own Tag equals sTag
        /// gets a fresh filter colour, and without a match backColor stays null and the control is
        /// left untouched unless the new-record override below applies.
        /// </summary>
        public void SetBackColor(int nLeistungsfilter, Dictionary<string, Variable> variableList, string sTag, SectionService sectionService, bool IsNeubezuegerReccod)
        {
            foreach (SectionDbControl secDbControl in SectionDbControlList)
            {
                IDbControl dbControl = secDbControl.DbControl;

                if (sectionService.IsActive(secDbControl.SectionID) == true && !dbControl.NoUserInput && dbControl != null)
                {
                    // null means leave this control as it is; each branch below may set it.
                    Color? backColor = null;
                    // Starts as true so that, when the tag test below skips the Aktivregel, the
                    // filter colouring still runs.
                    bool? bActiv = true;

                    // CDBLabel have no tag
                    if (((string.IsNullOrEmpty(sTag)) || (sTag == "V01.00")) ||
                        (m_slAktivParameterList.Contains(sTag) || m_slFilterParameterList.Contains(sTag)))
                    {
                        // null (no rule, a failed compile or a failed run) is treated like true:
                        // the control gets the blank colour and filter colouring continues. Only
                        // false disables it.
                        bActiv = ExecuteAktivregel(variableList);

                        if (bActiv.HasValue && !bActiv.Value)
                        {
                            backColor = cDisabledColor;
                        }
                        else
                        {
                            backColor = cBlankColor;
                        }
                    }

                    // if aktivregel is true
                    if (!bActiv.HasValue || (bActiv.HasValue && bActiv.Value))
                    {
                        // CDbCheckbox is not filter!
                        if (!(dbControl is Concevis.Windows.Controls.Db.CDbCheckBox))
                        {
                            // Same test as above plus a match on the control's own Tag, so the
                            // control that changed is recoloured even when its field is not a rule
                            // parameter.
                            if (((string.IsNullOrEmpty(sTag)) ||
                                 (sTag == "V01.00") || ((string)(((Control)dbControl).Tag) == sTag) ||
                                 (m_slAktivParameterList.Contains(sTag) || m_slFilterParameterList.Contains(sTag))))
                            {
                                backColor = GetBackColor(nLeistungsfilter, variableList, (dbControl.CurrentValueAsString));
                            }

                            if (IsNeubezuegerReccod == true)
                            {
                                // nur für neue Bezüger nach FilterfarbeAnfangszustand rechenen
                                if (FilterfarbeAnfangszustand != null)
                                {
                                    // Replaces any colour from GetBackColor and also applies when
                                    // the tag test above did not match. A new record's
                                    // non-checkbox control is therefore coloured from the initial
                                    // state whenever that state is set and the Aktivregel did not
                                    // return false.
                                    backColor = FilterValue2Color(FilterfarbeAnfangszustand.Value, variableList, dbControl.CurrentValueAsString);
                                }
                            }
                        }
                    }

                    if (backColor != null)
                    {
                        // Checkboxes keep their colour but still have Enabled and ForeColor set
                        // below.
                        if (!(dbControl is Concevis.Windows.Controls.Db.CDbCheckBox) && !(dbControl is CDbSkosCheckBox))
                        {
                            if (dbControl is Concevis.Windows.Controls.Db.CDbComboBox)
                            {
                                ((Concevis.Windows.Controls.Db.CDbComboBox)dbControl).NormalBackColor = (Color)backColor;
                                ((Concevis.Windows.Controls.Db.CDbComboBox)dbControl).BackColor = (Color)backColor;
                            }
                            else if (dbControl is Concevis.Windows.Controls.Db.CDbDateControl)
                            {
                                ((Concevis.Windows.Controls.Db.CDbDateControl)dbControl).NormalBackColor = (Color)backColor;
                                ((Concevis.Windows.Controls.Db.CDbDateControl)dbControl).BackColor = (Color)backColor;
                            }
                            else if (dbControl is Concevis.Windows.Controls.Db.CDbTextBox)
                            {
                                ((Concevis.Windows.Controls.Db.CDbTextBox)dbControl).NormalBackColor = (Color)backColor;
                                ((Concevis.Windows.Controls.Db.CDbTextBox)dbControl).BackColor = (Color)backColor;
                            }
                            else
                            {
                                ((Control)dbControl).BackColor = (Color)backColor;
                            }
                        }

                        // A control in error state gets its normal text colour back, whether or
                        // not it ends up enabled.
                        if (dbControl.ErrorState == true)
                        {
                            ((Control)dbControl).ForeColor = SystemColors.WindowText;
                        }

                        ((Control)dbControl).Enabled = ((Color)backColor != cSuppressColor) &&
                                                       ((Color)backColor != cDisabledColor);
                        // A suppressed field must not keep a value, so text boxes are emptied and
                        // combo boxes lose their selection. Each is only touched when there is
                        // something to clear, so nothing is assigned otherwise.
                        if ((Color)backColor == cSuppressColor)
                        {
                            if (dbControl is Concevis.Windows.Controls.Db.CDbTextBox)
                            {
                                Concevis.Windows.Controls.Db.CDbTextBox dbControl1 = (Concevis.Windows.Controls.Db.CDbTextBox)dbControl;

                                if (dbControl1.Text != String.Empty)
                                {
                                    // Set true only for the duration of the clear and reset right
                                    // after, so anything that reads sectionService during this
                                    // assignment sees it set.
                                    sectionService.IsControlValueChangedFromBackColor = true;

                                    dbControl1.Text = String.Empty;

                                    sectionService.IsControlValueChangedFromBackColor = false;
                                }
                            }
                            else if (dbControl is Concevis.Windows.Controls.Db.CDbComboBox)
                            {
                                Concevis.Windows.Controls.Db.CDbComboBox dbControl1 = (Concevis.Windows.Controls.Db.CDbComboBox)dbControl;

                                if (dbControl1.SelectedItem != null)
                                {
                                    sectionService.IsControlValueChangedFromBackColor = true;

                                    dbControl1.SelectedItem = null;

                                    sectionService.IsControlValueChangedFromBackColor = false;
                                }
                            }
                        }

                        // Calculated fields become read-only for text and date controls. Any
                        // other colour makes them editable again.
                        bool bCalculated = (Color)backColor == cCalculatedColor;
                        if (dbControl is Concevis.Windows.Controls.Db.CDbTextBox)
                        {
                            ((Concevis.Windows.Controls.Db.CDbTextBox)dbControl).ReadOnly = bCalculated;
                        }
                        else if (dbControl is Concevis.Windows.Controls.Db.CDbDateControl)
                        {
                            ((Concevis.Windows.Controls.Db.CDbDateControl)dbControl).ReadOnly = bCalculated;
                        }

                        // Disabled controls keep whatever ForeColor they had, apart from the
                        // error-state reset above; only enabled ones are reset here.
                        if (((Control)dbControl).Enabled == true)
                        {
                            ((Control)dbControl).ForeColor = SystemColors.WindowText;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up this field's FilterValue for the given Leistungsfilter and turns it into a
        /// colour. A missing entry is traced and yields the blank colour, which leaves the control
        /// enabled and editable.
        /// </summary>
        internal Color GetBackColor(int nLeistungsfilter, Dictionary<string, Variable> variableList, string currentValue)
        {
            Color backColor = cBlankColor;

            if (m_FilterValues.ContainsKey(nLeistungsfilter))
            {
                backColor = FilterValue2Color(m_FilterValues[nLeistungsfilter], variableList, currentValue);
            }
            else
            {
                CTrace.TraceInfo(string.Format("FilterFarbe for FeldNr '{0} ({1}.{2})' and Leistungsfilter {3} is missing\n", Feldnr, Tabelle, Feld, nLeistungsfilter));
            }

            return backColor;
        }

        /// <summary>
        /// Single-colour values only colour an empty control, except grau, which always suppresses:
        /// rot with value "" gives the mandatory colour, while rot with "12" gives blank. Combined
        /// values run the Filterregel and keep its colour only if the control is empty or the
        /// colour is disabled or calculated. For example, rotgrau with "12" and a true rule gives
        /// mandatory, which is dropped for blank, while a false rule gives disabled, which is kept.
        /// </summary>
        private Color FilterValue2Color(FilterValue filterValue, Dictionary<string, Variable> variableList, string currentValue)
        {
            Color backColor = cBlankColor;

            switch (filterValue)
            {
                case FilterValue.rot:
                case FilterValue.gelb:
                case FilterValue.grau:
                    if ((currentValue == String.Empty) || (filterValue == FilterValue.grau))
                    {
                        switch (filterValue)
                        {
                            case FilterValue.rot:
                                backColor = cMandatoryColor;
                                break;
                            case FilterValue.gelb:
                                backColor = cOptionalColor;
                                break;
                            case FilterValue.grau:
                                backColor = cSuppressColor;
                                break;
                        }
                    }
                    break;

                case FilterValue.rotgelb:
                case FilterValue.rotgrau:
                case FilterValue.gelbgrau:
                case FilterValue.tuerkisgrau:
                    // rotgelb can only produce colours that are dropped for a non-empty value, so
                    // its rule is not run then. The other three can produce disabled or calculated
                    // colours and always run it.
                    if ((currentValue == String.Empty) || (filterValue == FilterValue.rotgrau) || (filterValue == FilterValue.gelbgrau) || (filterValue == FilterValue.tuerkisgrau))
                    {
                        Color __backColor = cBlankColor;
                        bool? bFilter = ExecuteFilterregel(variableList);

                        if (bFilter != null)
                        {
                            switch (filterValue)
                            {
                                case FilterValue.rotgelb:
                                    __backColor = ((bool)bFilter) ? cMandatoryColor : cOptionalColor;
                                    break;
                                case FilterValue.rotgrau:
                                    __backColor = ((bool)bFilter) ? cMandatoryColor : cDisabledColor;
                                    break;
                                case FilterValue.gelbgrau:
                                    __backColor = ((bool)bFilter) ? cOptionalColor : cDisabledColor;
                                    break;
                                case FilterValue.tuerkisgrau:
                                    __backColor = ((bool)bFilter) ? cCalculatedColor : cDisabledColor;
                                    break;
                            }
                        }
                        else
                        {
                            // null comes from an empty Filterregel, a failed compile or a failed
                            // run.
                            CTrace.TraceInfo(string.Format("Filterregel for FeldNr '{0} ({1}.{2})' is missing\n", Feldnr, Tabelle, Feld));

                            switch (filterValue)
                            {
                                case FilterValue.rotgelb:
                                    __backColor = cRegelMissingColorRotGelb;
                                    break;
                                case FilterValue.rotgrau:
                                    __backColor = cRegelMissingColorRotGrau;
                                    break;
                                case FilterValue.gelbgrau:
                                    __backColor = cRegelMissingColorGelbGrau;
                                    break;
                                case FilterValue.tuerkisgrau:
                                    __backColor = cRegelMissingColorTuerkisGrau;
                                    break;
                            }
                        }

                        if (currentValue == String.Empty || __backColor == cSuppressColor || __backColor == cDisabledColor || __backColor == cCalculatedColor)
                            backColor = __backColor;
                    }
                    break;
            }

            return backColor;
        }

        /// <summary>
        /// Runs this field's Aktivregel against the current values. Returns null when there is no
        /// rule text, or when the compile or the run fails.
        /// </summary>
        private bool? ExecuteAktivregel(Dictionary<string, Variable> variableList)
        {
            bool? bReturn = null;
            String sAktivregel = m_sAktivregel;

            if ((sAktivregel != null) && (sAktivregel.Length > 0))
            {
                // Compiled lazily on the first call and cached. A failed compile leaves the field
                // null, so it is tried again on every later call.
                if (m_AktivregelAssembly == null)
                {
                    m_AktivregelAssembly = CompileScript(false, sAktivregel);
                }

                if (m_AktivregelAssembly != null)
                {
                    bReturn = ExecuteScript(m_AktivregelAssembly, m_slAktivParameterList, variableList);
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Same flow as ExecuteAktivregel, using the filter source, parameter list and cache.
        /// </summary>
        private bool? ExecuteFilterregel(Dictionary<string, Variable> variableList)
        {
            bool? bReturn = null;
            String sFilterregel = m_sFilterregel;

            if ((sFilterregel != null) && (sFilterregel.Length > 0))
            {
                if (m_FilterregelAssembly == null)
                {
                    m_FilterregelAssembly = CompileScript(true, sFilterregel);
                }

                if (m_FilterregelAssembly != null)
                {
                    bReturn = ExecuteScript(m_FilterregelAssembly, m_slFilterParameterList, variableList);
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Wraps the rule text as the body of RunScript in a class Script implementing
        /// ScriptingInterface.IScriptType1. A rule is thus a sequence of statements that reads
        /// values[i] in parameter-list order and sets bReturn, e.g. bReturn = values[0] != ""; and
        /// a rule that never assigns bReturn returns false. Compile errors are traced together with
        /// the full source, and the method then returns null.
        /// </summary>
        private System.Reflection.Assembly CompileScript(bool bFilter, string sRegel)
        {
            System.Reflection.Assembly assembly = null;

            string sPreCode = "public class Script : ScriptingInterface.IScriptType1\r\n" +
                              "{\r\n" +
                              "\tpublic bool RunScript(params string[] values)\r\n" +
                              "\t{\r\n" +
                              "\t\tbool bReturn = false;\r\n";

            string sPostCode = "\t    return bReturn;        \r\n" +
                               "\t}    \r\n" +
                               "}";
            var	sSource= sPreCode + sRegel + sPostCode;

            try
            {
                assembly = SOSTAT.Services.Utils.EmbeddedScripting.CompileCode(Feldnr + (bFilter ? "_filter" : "_aktiv"), bFilter ? FilterDat : AktivDat, sSource);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, "FeldNr: " + Feldnr + "\n" + (bFilter ? "Filter" : "Aktiv") + "Regel: " + sSource);
            }

            return assembly;
        }

        /// <summary>
        /// Builds the argument array from the Value of each named variable, then runs the script. A
        /// name missing from variableList throws KeyNotFoundException here, before the try, while
        /// exceptions from the run itself are traced and give null.
        /// </summary>
        private bool? ExecuteScript(System.Reflection.Assembly compiledAssembly, List<string> slParameterList, Dictionary<string, Variable> variableList)
        {
            bool? bReturn = null;
            String[] sValues = new String[slParameterList.Count];
            int nIndex = 0;

            foreach (string sParameter in slParameterList)
            {
                sValues[nIndex++] = variableList[sParameter].Value;
            }

            try
            {
                bReturn = SOSTAT.Services.Utils.EmbeddedScripting.RunScript(compiledAssembly, sValues);
            }
            catch (Exception ex)
            {
                CTrace.TraceException(ex.StackTrace, ex.Message, String.Empty);
            }

            return bReturn;
        }

        /// <summary>
        /// Rewrites numbers starting with V05. (but not V05.i.), V11., V40. or V99. that have a
        /// further dot after the first character following the first dot; that character, unless it
        /// is '0', becomes 'p'. So "V05.3.2" gives "V05.p.2" and "V05.12.3" gives "V05.p2.3", while
        /// "V05.0.2" and "V11.12" stay unchanged. Other input is returned as is, and null input
        /// throws.
        /// </summary>
        public static string TransformFeldnr(string sFeldnr)
        {
            String sFeldnrOut = sFeldnr;

            if ((sFeldnrOut.StartsWith("V05.") && (!sFeldnrOut.StartsWith("V05.i."))) || (sFeldnrOut.StartsWith("V11."))
                || (sFeldnrOut.StartsWith("V40.")) || (sFeldnrOut.StartsWith("V99.")))
            {
                // Index of the first character after the first dot; for all four prefixes this is
                // 4.
                int nStaffel = sFeldnrOut.IndexOf('.') + 1;

                // The dot search starts one past that character, so at least one character must
                // follow the first dot: "V11." alone makes Substring(5) throw
                // ArgumentOutOfRangeException.
                if ((sFeldnrOut.Substring(nStaffel + 1).IndexOf('.') >= 0) && (sFeldnrOut[nStaffel] != '0'))
                {
                    sFeldnrOut = sFeldnrOut.Substring(0, nStaffel) + "p" + sFeldnrOut.Substring(nStaffel + 1);
                }
            }

            return sFeldnrOut;
        }
    }
}
