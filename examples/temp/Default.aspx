<%@ Page Language="C#" EnableEventValidation="false" %>
<%@ Register TagPrefix="d" Namespace="DalvaTia" Assembly="DalvaTia" %>
<script runat="server">
void Page_Load(object sender, EventArgs e)
{
    if (!IsPostBack)
        c1.Init();
    c3.Export += (s, a) => exported.Text = "Exported: " + a.CentigradeValue + " C = " + a.FahrenheitValue + " F";
}
void Page_PreRender(object sender, EventArgs e)
{
    c2.OnPreRender();
    c3.OnPreRender();
}
</script>
<html>
<body>
<form runat="server">
<d:SimpleCtl id="simple" runat="server"><p>A child of SimpleCtl.</p></d:SimpleCtl>
<p><d:TemperatureConverterCtl1 id="c1" runat="server"/></p>
<p><d:TemperatureConverterCtl2 id="c2" runat="server"/></p>
<p><d:TemperatureConverterCtl3 id="c3" runat="server"/></p>
<p><asp:Label id="exported" runat="server"/></p>
</form>
</body>
</html>
