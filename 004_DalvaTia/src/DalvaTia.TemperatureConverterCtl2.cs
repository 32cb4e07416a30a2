/*
 * Defines a control that takes part in postbacks as both a data handler and an event handler. It
 * forwards each postback callback, its two temperature properties, OnPreRender and Render to
 * telsalinBridge by name, with this instance's handle. The interface members are implemented
 * explicitly, so they are reachable only through the interfaces, and each of their calls also
 * passes the interface-qualified name.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telsalin;
namespace DalvaTia{
public class TemperatureConverterCtl2:System.Web.UI.Control,System.Web.UI.IPostBackEventHandler,System.Web.UI.IPostBackDataHandler{
private static ToTelsalin telsalinBridge=new ToTelsalin(System.Reflection.Assembly.GetExecutingAssembly(),"temp","DalvaTia.TemperatureConverterCtl2",1,typeof(TemperatureConverterCtl2),null,null);
private int telsalin_instance;
private int __nb4e08a37812e71d5a920cacb(){return telsalin_instance;} 
private  void telsalin_constructor(){
} 
private static  void telsalin_initializer(){
} 
public double CentigradeValue{
get{return (double)Convert.ChangeType(telsalinBridge.Call("get_CentigradeValue","CentigradeValue",telsalin_instance,null,typeof(double)),typeof(double));}
 set{telsalinBridge.Call("set_CentigradeValue","CentigradeValue",telsalin_instance,value,null);}}
public double FahrenheitValue{
get{return (double)Convert.ChangeType(telsalinBridge.Call("get_FahrenheitValue","FahrenheitValue",telsalin_instance,null,typeof(double)),typeof(double));}
 set{telsalinBridge.Call("set_FahrenheitValue","FahrenheitValue",telsalin_instance,value,null);}}
bool System.Web.UI.IPostBackDataHandler.LoadPostData(System.String postDataKey,System.Collections.Specialized.NameValueCollection values){
// ASP.NET calls RaisePostDataChangedEvent later only when this returns true, so the bridge's
// answer decides whether a change event follows.
return (bool)Convert.ChangeType(telsalinBridge.Call("LoadPostData","IPostBackDataHandler.LoadPostData",telsalin_instance,new object[]{postDataKey,values},typeof(bool)),typeof(bool));}
/// <summary>
/// This overload takes no EventArgs, so it is a separate method from the lifecycle's
/// OnPreRender(EventArgs) and runs only when called directly.
/// </summary>
public void OnPreRender(){
telsalinBridge.Call("OnPreRender",null,telsalin_instance,null,null);
} 
void System.Web.UI.IPostBackEventHandler.RaisePostBackEvent(System.String eventArg){
telsalinBridge.Call("RaisePostBackEvent","IPostBackEventHandler.RaisePostBackEvent",telsalin_instance,eventArg,null);
} 
void System.Web.UI.IPostBackDataHandler.RaisePostDataChangedEvent(){
telsalinBridge.Call("RaisePostDataChangedEvent","IPostBackDataHandler.RaisePostDataChangedEvent",telsalin_instance,null,null);
} 
protected override void Render(System.Web.UI.HtmlTextWriter output){
telsalinBridge.Call("Render",null,telsalin_instance,output,null);
} 
public virtual void __na36643f550c126d906f87486(System.Web.UI.HtmlTextWriter output){
base.Render(output);}
public TemperatureConverterCtl2(){telsalin_instance=telsalinBridge.CreateInstance(this);telsalin_constructor();}
static TemperatureConverterCtl2(){telsalin_initializer();}
}
}
