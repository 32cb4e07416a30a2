/*
 * Defines a postback-aware temperature control that forwards its properties, postback callbacks,
 * OnPreRender and Render to telsalinBridge by name, with this instance's handle. It also keeps an
 * Export event locally. Subscribing stores a single delegate in ExportHandler, and RaiseExport
 * invokes that delegate directly without going through the bridge.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telsalin;
namespace DalvaTia{
public partial class TemperatureConverterCtl3:System.Web.UI.Control,System.Web.UI.IPostBackEventHandler,System.Web.UI.IPostBackDataHandler{
private static ToTelsalin telsalinBridge=new ToTelsalin(System.Reflection.Assembly.GetExecutingAssembly(),"temp","DalvaTia.TemperatureConverterCtl3",1,typeof(TemperatureConverterCtl3),null,null);
private int telsalin_instance;
public event ExportDelegate Export{
// The handler passed in is ignored, and the stored one is always cleared.
remove{ExportHandler=null;}
 // Running the remove accessor first clears ExportHandler, and then the new delegate replaces it,
 // so at most one subscriber is kept. For example, after handlers A and then B are added, only B
 // runs.
 add{Export-=value;ExportHandler=value;}}
/// <summary>
/// Because this field is public, code can also assign or clear the handler directly, bypassing the
/// event accessors.
/// </summary>
public ExportDelegate ExportHandler;
public double CentigradeValue{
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
bool System.Web.UI.IPostBackDataHandler.LoadPostData(System.String postDataKey,System.Collections.Specialized.NameValueCollection values){
return (bool)Convert.ChangeType(telsalinBridge.Call("LoadPostData","IPostBackDataHandler.LoadPostData",telsalin_instance,new object[]{postDataKey,values},typeof(bool)),typeof(bool));}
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
public void RaiseExport(object sender,DalvaTia.TemperatureConverterCtl3.ExportEventArgs e){
// With no subscriber, raising Export does nothing instead of throwing.
if(ExportHandler==null){
return;}
ExportHandler(sender,e);
} 
public TemperatureConverterCtl3(){telsalin_instance=telsalinBridge.CreateInstance(this);telsalin_constructor();}
static TemperatureConverterCtl3(){telsalin_initializer();}
}
}
