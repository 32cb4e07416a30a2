// Stand-in for the APL workspace temp, which holds the APL classes behind DalvaTia's ASP.NET server
// controls: their functions, written in C#.
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telsalin
{
    static class TempWorkspace
    {
        static double C2F(double c) => c * 9 / 5 + 32;
        static double F2C(double f) => (f - 32) * 5 / 9;

        public class SimpleCtl
        {
            readonly DalvaTia.SimpleCtl c;
            public SimpleCtl(DalvaTia.SimpleCtl c) { this.c = c; }
            public void Render(HtmlTextWriter output) { output.Write("<h3>SimpleCtl</h3>"); c.__na36643f550c126d906f87486(output); }
        }

        /// <summary>Two text boxes and two buttons as children; the boxes hold the values.</summary>
        public class TemperatureConverterCtl1
        {
            readonly DalvaTia.TemperatureConverterCtl1 c;
            public TemperatureConverterCtl1(DalvaTia.TemperatureConverterCtl1 c) { this.c = c; }
            TextBox Box(string id) => (TextBox)c.FindControl(id);
            public void CreateChildControls()
            {
                Button c2f = new Button { ID = "C2F", Text = "C2F" }, f2c = new Button { ID = "F2C", Text = "F2C" };
                c2f.Click += c.C2FConvertBtn_Click;
                f2c.Click += c.F2CConvertBtn_Click;
                foreach (Control x in new Control[] { new TextBox { ID = "C" }, c2f, new TextBox { ID = "F" }, f2c })
                    c.Controls.Add(x);
            }
            public double get_CentigradeValue() => double.Parse(Box("C").Text);
            public void set_CentigradeValue(double v) => Box("C").Text = v.ToString();
            public double get_FahrenheitValue() => double.Parse(Box("F").Text);
            public void set_FahrenheitValue(double v) => Box("F").Text = v.ToString();
            public void C2FConvertBtn_Click(object sender, System.EventArgs e) { if (double.TryParse(Box("C").Text, out double v)) set_FahrenheitValue(C2F(v)); }
            public void F2CConvertBtn_Click(object sender, System.EventArgs e) { if (double.TryParse(Box("F").Text, out double v)) set_CentigradeValue(F2C(v)); }
            public void Init() { set_CentigradeValue(0); set_FahrenheitValue(32); }
        }

        /// <summary>Renders two inputs, the Centigrade one named by UniqueID, and two postback buttons.</summary>
        public class TemperatureConverterCtl2
        {
            protected readonly Control c;
            string C, F;
            public TemperatureConverterCtl2(Control c) { this.c = c; }
            public double get_CentigradeValue() => double.Parse(C);
            public void set_CentigradeValue(double v) => C = v.ToString();
            public double get_FahrenheitValue() => double.Parse(F);
            public void set_FahrenheitValue(double v) => F = v.ToString();
            public void Render(HtmlTextWriter w)
            {
                ClientScriptManager s = c.Page.ClientScript;
                w.Write("<input name='{0}' value='{1}'/><input type='button' value='C2F' onclick=\"{3}\"/><input name='{0}_F' value='{2}'/><input type='button' value='F2C' onclick=\"{4}\"/>",
                    c.UniqueID, HttpUtility.HtmlAttributeEncode(C), HttpUtility.HtmlAttributeEncode(F), s.GetPostBackEventReference(c, "C2F"), s.GetPostBackEventReference(c, "F2C"));
            }
            public bool LoadPostData(string postDataKey, NameValueCollection values)
            {
                bool changed = values[postDataKey] != C || values[postDataKey + "_F"] != F;
                C = values[postDataKey];
                F = values[postDataKey + "_F"];
                return changed;
            }
            public void RaisePostBackEvent(string eventArg)
            {
                if (!double.TryParse(eventArg == "C2F" ? C : F, out double v))
                    return;
                if (eventArg == "C2F")
                    set_FahrenheitValue(C2F(v));
                else
                    set_CentigradeValue(F2C(v));
                Converted();
            }
            protected virtual void Converted() { }
            public void RaisePostDataChangedEvent() { }
            public void OnPreRender() => c.Page.RegisterRequiresPostBack(c);
        }

        /// <summary>As TemperatureConverterCtl2, exporting both values after each conversion.</summary>
        public class TemperatureConverterCtl3 : TemperatureConverterCtl2
        {
            public TemperatureConverterCtl3(DalvaTia.TemperatureConverterCtl3 c) : base(c) { }
            protected override void Converted() => ((DalvaTia.TemperatureConverterCtl3)c).RaiseExport(c, new DalvaTia.TemperatureConverterCtl3.ExportEventArgs(get_CentigradeValue(), get_FahrenheitValue()));
        }
    }
}
