/*
 * Defines a web control whose rendering is forwarded to telsalinBridge under the name "Render",
 * while __na36643f550c126d906f87486 gives public access to the base Control rendering.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telsalin;
namespace DalvaTia{
public class SimpleCtl:System.Web.UI.Control{
/// <summary>
/// Static field initializers run before the static constructor body, so this bridge already
/// exists when telsalin_initializer runs.
/// </summary>
private static ToTelsalin telsalinBridge=new ToTelsalin(System.Reflection.Assembly.GetExecutingAssembly(),"temp","DalvaTia.SimpleCtl",1,typeof(SimpleCtl),null,null);
private int telsalin_instance;
private int __nb4e08a37812e71d5a920cacb(){return telsalin_instance;} 
private  void telsalin_constructor(){
} 
private static  void telsalin_initializer(){
} 
protected override void Render(System.Web.UI.HtmlTextWriter output){
// This override does not call base.Render itself, so any default child rendering has to go through
// __na36643f550c126d906f87486.
telsalinBridge.Call("Render",null,telsalin_instance,output,null);
} 
public virtual void __na36643f550c126d906f87486(System.Web.UI.HtmlTextWriter output){
base.Render(output);}
/// <summary>
/// CreateInstance must return before telsalin_constructor or any forwarded call runs, because every
/// call passes telsalin_instance, which is 0 until then.
/// </summary>
public SimpleCtl(){telsalin_instance=telsalinBridge.CreateInstance(this);telsalin_constructor();}
static SimpleCtl(){telsalin_initializer();}
}
}
