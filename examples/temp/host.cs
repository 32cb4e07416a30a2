// Prints the HTML of Default.aspx in this folder, as ASP.NET makes it: a GET, or a POST of the
// form data (application/x-www-form-urlencoded) given as the one argument.
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;

public class Host : MarshalByRefObject
{
    static void Main(string[] args)
    {
        Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')));
        Console.Write(host.Request(args.Length > 0 ? Encoding.UTF8.GetBytes(args[0]) : null));
    }

    public string Request(byte[] form)
    {
        StringWriter output = new StringWriter();
        HttpRuntime.ProcessRequest(new WorkerRequest(form, output));
        return output.ToString();
    }

    class WorkerRequest : SimpleWorkerRequest
    {
        readonly byte[] form;
        public WorkerRequest(byte[] form, TextWriter output) : base("Default.aspx", "", output) { this.form = form; }
        public override string GetHttpVerbName() => form == null ? "GET" : "POST";
        public override byte[] GetPreloadedEntityBody() => form;
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override string GetKnownRequestHeader(int index) => form == null ? null : index == HeaderContentType ? "application/x-www-form-urlencoded" : index == HeaderContentLength ? form.Length.ToString() : null;
    }
}
