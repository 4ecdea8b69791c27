// Stand-in for Google.GData (the old Google Calendar data API client), which is not served: only the
// members the code calls. It talks JSON to the local stand-in of the calendar service, whose address
// is the appSetting "googleCalendarUrl" (default http://127.0.0.1:8089/); the path is the feed's own
// (e.g. /calendar/feeds/default/private/full), the user and password go as HTTP Basic authorization.
//   POST   {url}{feed}        body: entry   -> the stored entry, with its "id"
//   GET    {url}{feed}                      -> {"entries":[entry, ...]}
//   DELETE {url}{feed}/{id}
// entry: {"id","title","content","locations":["..."],"times":[{"start","end"}],"reminders":[{"minutes","method"}]}
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using Google.GData.Calendar;
using Google.GData.Extensions;
using Newtonsoft.Json.Linq;

namespace Google.GData.Client
{
    public class Service
    {
        private string usuario;
        private string senha;

        /// <summary>
        /// Both names are ignored in this stub, unlike GData, which uses them when it signs in to
        /// the service.
        /// </summary>
        public Service(string serviceName, string applicationName)
        {
        }

        public void setUserCredentials(string username, string password)
        {
            usuario = username;
            senha = password;
        }

        public TEntry Insert<TEntry>(Uri feedUri, TEntry entry) where TEntry : AtomEntry
        {
            var json = JObject.Parse(Chamar("POST", Endereco(feedUri), entry.ParaJson().ToString()));
            entry.Ler(json, this, feedUri);
            return entry;
        }

        public AtomFeed Query(FeedQuery feedQuery)
        {
            var json = JObject.Parse(Chamar("GET", Endereco(feedQuery.Uri), null));
            var feed = new AtomFeed();
            foreach (JObject item in json["entries"] ?? new JArray())
            {
                var entry = new EventEntry();
                // Ler is not overridden by EventEntry, so only id, title and content are read
                // back. Queried entries come with empty Locations, Times and Reminders, unlike
                // GData, which parses them from the feed.
                entry.Ler(item, this, feedQuery.Uri);
                feed.Entries.Add(entry);
            }
            return feed;
        }

        internal void Excluir(Uri feedUri, string id)
        {
            Chamar("DELETE", Endereco(feedUri) + "/" + Uri.EscapeDataString(id), "");
        }

        private static string Endereco(Uri feedUri)
        {
            // Only the path of the feed URI is kept: its host and any query string are dropped.
            // GData requests the URI as given.
            return (ConfigurationManager.AppSettings["googleCalendarUrl"] ?? "http://127.0.0.1:8089/").TrimEnd('/') + feedUri.AbsolutePath;
        }

        private string Chamar(string metodo, string url, string corpo)
        {
            using (var cliente = new WebClient { Encoding = Encoding.UTF8 })
            {
                cliente.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(usuario + ":" + senha));
                if (corpo == null)
                {
                    return cliente.DownloadString(url);
                }
                cliente.Headers[HttpRequestHeader.ContentType] = "application/json";
                return cliente.UploadString(url, metodo, corpo);
            }
        }
    }

    public class FeedQuery
    {
        public Uri Uri { get; set; }
    }

    public class AtomFeed
    {
        public List<AtomEntry> Entries { get; } = new List<AtomEntry>();
    }

    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }

    public class AtomContent
    {
        public string Content { get; set; }
    }

    public class AtomEntry
    {
        private Service servico;
        private Uri feed;

        public string Id { get; private set; }

        public AtomTextConstruct Title { get; } = new AtomTextConstruct();

        public AtomContent Content { get; } = new AtomContent();

        public void Delete()
        {
            servico.Excluir(feed, Id);
        }

        internal virtual JObject ParaJson()
        {
            return new JObject { ["title"] = Title.Text, ["content"] = Content.Content };
        }

        internal virtual void Ler(JObject json, Service servico, Uri feed)
        {
            this.servico = servico;
            this.feed = feed;
            Id = (string)json["id"];
            Title.Text = (string)json["title"];
            Content.Content = (string)json["content"];
        }
    }
}

namespace Google.GData.Calendar
{
    using Google.GData.Client;

    public class EventEntry : AtomEntry
    {
        public List<Where> Locations { get; } = new List<Where>();

        public List<When> Times { get; } = new List<When>();

        public List<Reminder> Reminders { get; } = new List<Reminder>();

        internal override JObject ParaJson()
        {
            var json = base.ParaJson();
            json["locations"] = new JArray(Locations.Select(l => l.ValueString));
            json["times"] = new JArray(Times.Select(t => new JObject { ["start"] = t.StartTime.ToString("o"), ["end"] = t.EndTime.ToString("o") }));
            json["reminders"] = new JArray(Reminders.Select(r => new JObject { ["minutes"] = r.Minutes, ["method"] = r.Method.ToString() }));
            return json;
        }
    }
}

namespace Google.GData.Extensions
{
    public class Where
    {
        public string ValueString { get; set; }
    }

    public class When
    {
        public When(DateTime start, DateTime end)
        {
            StartTime = start;
            EndTime = end;
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }

    public class Reminder
    {
        public enum ReminderMethod { alert, email, sms }

        public int Minutes { get; set; }

        public ReminderMethod Method { get; set; }
    }
}
