/*
 * Asks the updates server which releases exist and marks each one as critical, optional or not
 * needed for the running version. GetAppUpdates posts the program code and Global.CurrentVersion
 * as form fields to Url. It reads the XML reply, deserializes it through Ds into Actualizare
 * entries and stores them in ListaActualizari. Each entry is then compared with the current
 * version using System.Version, so parts compare as numbers (2.10.0 is above 2.9.0). Network,
 * HTTP-status and XML failures all surface as one generic exception carrying mesajEroare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Serialization;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace RentaRia.Classes
{
    public static class UpdateInfo
    {
        /// <summary>
        /// The same message is used for every failure, so callers cannot tell a network error from
        /// a malformed reply.
        /// </summary>
        private static string mesajEroare = "A aparut o eroare la preluarea actualizarilor!";

        /// <summary>The updates server; the host's --updates setting points it elsewhere.</summary>
        public static string Url { get; set; } = "https://updates.example/GetLatestVersionPosLine.php";

        public static async Task GetAppUpdates()
        {
            string program = "PM";
            string url = Url;

            string xmlData = string.Empty;
            int verMajor = 0, verMinor = 0, verPatch = 0;

            // Global.CurrentVersion must have at least three dot-separated integer parts;
            // otherwise Split or Convert throws here, before any request is sent.
            string[] numeVersiune = Global.CurrentVersion.Split('.');
            verMajor = Convert.ToInt32(numeVersiune[0]);
            verMinor = Convert.ToInt32(numeVersiune[1]);
            verPatch = Convert.ToInt32(numeVersiune[2]);
            Version versiuneCurenta = new Version(verMajor, verMinor, verPatch);

            var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            var collection = new List<KeyValuePair<string, string>>();

            collection.Add(new("program", program));
            collection.Add(new("versiuneCurenta", Global.CurrentVersion));

            var content = new FormUrlEncodedContent(collection);
            request.Content = content;

            try
            {
                // EnsureSuccessStatusCode turns a non-success status into an exception, which the
                // catch below replaces with mesajEroare.
                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                xmlData = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                throw new Exception(mesajEroare);
            }

            using (StringReader reader = new StringReader(xmlData))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Ds));

                try
                {
                    Ds ObjList = (Ds)serializer.Deserialize(reader);
                    // ListaActualizari is replaced only after both deserializing and copying
                    // succeed; a failure leaves the previous list in place.
                    ListaActualizari = new List<Actualizare>(ObjList.Actualizari);
                }
                catch (Exception ex)
                {
                    throw new Exception(mesajEroare);
                }
                if (ListaActualizari != null)
                {
                    // Entries are classified by changing them in place; the default NoUpdate
                    // remains when neither version is newer.
                    foreach (Actualizare ac in ListaActualizari)
                    {
                        int verMajorAC, verMinorAC, verPatchAC = 0;

                        //Update critic
                        numeVersiune = ac.VersiuneMinima.Split('.');
                        verMajorAC = Convert.ToInt32(numeVersiune[0]);
                        verMinorAC = Convert.ToInt32(numeVersiune[1]);
                        verPatchAC = Convert.ToInt32(numeVersiune[2]);

                        // The minimum version is checked first: if it is above the current one,
                        // the entry is critical and its own version is not examined. Example:
                        // current 2.3.1 and minimum 2.4.0 give CriticalUpdate.
                        if (new Version(verMajorAC, verMinorAC, verPatchAC) > versiuneCurenta)
                        {
                            // Critical UPDATE!!
                            ac.UpdateChoice = UpdateChoice.CriticalUpdate;
                        }
                        else
                        {
                            int verMajorACOpt, verMinorACOpt, verPatchACOpt = 0;

                            //Update optional
                            numeVersiune = ac.Versiune.Split('.');
                            verMajorACOpt = Convert.ToInt32(numeVersiune[0]);
                            verMinorACOpt = Convert.ToInt32(numeVersiune[1]);
                            verPatchACOpt = Convert.ToInt32(numeVersiune[2]);

                            // Only a strictly greater version counts: with current 2.3.1 and
                            // minimum 2.0.0, version 2.3.5 gives OptionalUpdate, while version
                            // 2.3.1 leaves NoUpdate.
                            if (new Version(verMajorACOpt, verMinorACOpt, verPatchACOpt) > versiuneCurenta)
                            {
                                // Optional UPDATE!!
                                ac.UpdateChoice = UpdateChoice.OptionalUpdate;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Filled by GetAppUpdates; empty until the first successful call.
        /// </summary>
        public static List<Actualizare> ListaActualizari = new();
    }


    /// <summary>
    /// The reply's root must be a 'ds' element in this XML namespace, or Deserialize throws.
    /// </summary>
    [XmlRoot("ds", Namespace = "http://tempuri.org/ds.xsd")]
    public class Ds
    {
        /// <summary>
        /// Each repeated 'actualizari' child element becomes one list item.
        /// </summary>
        [XmlElement("actualizari")]
        public List<Actualizare> Actualizari { get; set; }
    }

    [XmlRoot(ElementName = "actualizari")]
    public class Actualizare
    {
        [XmlElement("versiune")]
        public string Versiune { get; set; }

        /// <summary>
        /// Parsed as an XML date-time; a value that cannot be parsed makes the whole reply fail.
        /// </summary>
        [XmlElement("data")]
        public DateTime Data { get; set; }

        [XmlElement("detalii")]
        public string Detalii { get; set; }

        [XmlElement("versiune_minima")]
        public string VersiuneMinima { get; set; }

        /// <summary>
        /// Starts at NoUpdate and is raised by GetAppUpdates after parsing.
        /// </summary>
        public UpdateChoice UpdateChoice {  get;set; } = UpdateChoice.NoUpdate;
    }
}
