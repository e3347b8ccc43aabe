// Stand-in for the ORCA API server (/api01rv2), which can't be had here: a small HTTP server on
// 127.0.0.1 that answers patientgetv2 and patientlst3v2 for the patients in patients.csv beside it,
// to user ormaster with Basic auth. Usage: OrcaApi [port (8000)] [password (orca123)]
using System.Net;
using System.Text;
using System.Xml.Linq;

string port = args.Length > 0 ? args[0] : "8000";
string password = args.Length > 1 ? args[1] : "orca123";
string authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("ormaster:" + password));
// Patient_ID, WholeName, WholeName_inKana, BirthDate, Sex
string[][] patients = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "patients.csv"))
    .Skip(1).Select(line => line.Split(',')).ToArray();

HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("ORCA API stand-in listening on http://127.0.0.1:" + port + "/");

while (true)
{
    HttpListenerContext context = listener.GetContext();
    HttpListenerResponse response = context.Response;
    XElement answer = null;
    if (context.Request.Headers["Authorization"] != authorization)
    {
        response.StatusCode = 401;
        response.AddHeader("WWW-Authenticate", "Basic realm=\"ORCA\"");
    }
    else if (context.Request.Url.AbsolutePath == "/api01rv2/patientgetv2")
    {
        string[] patient = patients.FirstOrDefault(p => p[0] == context.Request.QueryString["id"]);
        answer = new XElement("patientinfores", new XAttribute("type", "record"),
            new XElement("Api_Result", patient == null ? "10" : "00"),
            patient == null ? null : Information("Patient_Information", patient));
    }
    else if (context.Request.Url.AbsolutePath == "/api01rv2/patientlst3v2")
    {
        string name = XDocument.Load(context.Request.InputStream).Root.Element("patientlst3req").Element("WholeName").Value;
        string[][] found = patients.Where(p => p[1].Contains(name) || p[2].Contains(name)).ToArray();
        answer = new XElement("patientlst2res", new XAttribute("type", "record"),
            new XElement("Api_Result", found.Length == 0 ? "21" : "00"),
            new XElement("Patient_Information", new XAttribute("type", "array"),
                found.Select(p => Information("Patient_Information_child", p))));
    }
    else response.StatusCode = 404;

    if (answer != null)
    {
        // indented, one element to a line, as ORCA answers
        byte[] body = Encoding.UTF8.GetBytes(new XElement("xmlio2", answer).ToString());
        response.ContentType = "application/xml; charset=utf-8";
        response.OutputStream.Write(body);
    }
    response.Close();
}

static XElement Information(string name, string[] patient) =>
    new XElement(name, new XAttribute("type", "record"),
        new XElement("Patient_ID", patient[0]), new XElement("WholeName", patient[1]),
        new XElement("WholeName_inKana", patient[2]), new XElement("BirthDate", patient[3]),
        new XElement("Sex", patient[4]));
