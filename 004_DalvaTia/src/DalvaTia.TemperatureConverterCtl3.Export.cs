namespace DalvaTia{
public delegate void ExportDelegate(object sender,TemperatureConverterCtl3.ExportEventArgs e);
public partial class TemperatureConverterCtl3{
/// <summary>
/// What the export hands over: the two temperatures.
/// </summary>
public class ExportEventArgs:System.EventArgs{
public readonly double CentigradeValue,FahrenheitValue;
public ExportEventArgs(double c,double f){CentigradeValue=c;FahrenheitValue=f;}
}
}
}
