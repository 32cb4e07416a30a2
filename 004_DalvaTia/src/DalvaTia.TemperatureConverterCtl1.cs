/*
 * Defines a control that forwards its two temperature properties, child-control creation, two
 * button click handlers and Init to telsalinBridge by name, together with this instance's handle.
 * Results come back as object and are converted to the declared type with Convert.ChangeType.
 * __nac7420a4893900c70014b52e exposes the base CreateChildControls, which the override itself
 * never calls.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telsalin;
namespace DalvaTia{
/// <summary>
/// As an INamingContainer, this control's ID prefixes the IDs of its children, so several instances
/// on one page do not clash.
/// </summary>
public class TemperatureConverterCtl1:System.Web.UI.Control,System.Web.UI.INamingContainer{
private static ToTelsalin telsalinBridge=new ToTelsalin(System.Reflection.Assembly.GetExecutingAssembly(),"temp","DalvaTia.TemperatureConverterCtl1",1,typeof(TemperatureConverterCtl1),null,null);
private int telsalin_instance;
public double CentigradeValue{
// A null result from the bridge makes ChangeType throw rather than return 0, because double is a
// value type.
get{return (double)Convert.ChangeType(telsalinBridge.Call("get_CentigradeValue","CentigradeValue",telsalin_instance,null,typeof(double)),typeof(double));}
 set{telsalinBridge.Call("set_CentigradeValue","CentigradeValue",telsalin_instance,value,null);}}
public double FahrenheitValue{
get{return (double)Convert.ChangeType(telsalinBridge.Call("get_FahrenheitValue","FahrenheitValue",telsalin_instance,null,typeof(double)),typeof(double));}
 set{telsalinBridge.Call("set_FahrenheitValue","FahrenheitValue",telsalin_instance,value,null);}}
private int __nb4e08a37812e71d5a920cacb(){return telsalin_instance;} 
private  void telsalin_constructor(){
} 
private static  void telsalin_initializer(){
} 
protected override void CreateChildControls(){
telsalinBridge.Call("CreateChildControls",null,telsalin_instance,null,null);
} 
public virtual void __nac7420a4893900c70014b52e(){
base.CreateChildControls();}
/// <summary>
/// Sender and event args are packed into one object array so the bridge receives both.
/// </summary>
public void C2FConvertBtn_Click(System.Object sender,System.EventArgs e){
telsalinBridge.Call("C2FConvertBtn_Click",null,telsalin_instance,new object[]{sender,e},null);
} 
public void F2CConvertBtn_Click(System.Object sender,System.EventArgs e){
telsalinBridge.Call("F2CConvertBtn_Click",null,telsalin_instance,new object[]{sender,e},null);
} 
public void Init(){
telsalinBridge.Call("Init",null,telsalin_instance,null,null);
} 
public TemperatureConverterCtl1(){telsalin_instance=telsalinBridge.CreateInstance(this);telsalin_constructor();}
static TemperatureConverterCtl1(){telsalin_initializer();}
}
}
