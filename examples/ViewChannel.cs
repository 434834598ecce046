/*
 * Runs an interactive view-channel station. The singleton client joins with fixed broker and topic
 * settings, and incoming messages and a polled contact list are printed. Each typed line becomes a
 * contact listing, a message to one station or a broadcast. A timer polls contacts on the thread
 * pool while the main thread reads input, and both stop before the client is disposed at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mirora.R3D.Common;
using Mirora.R3D.ViewChannel;

namespace Mirora.R3D.Examples
{
    public static partial class Program
    {
        /// <summary>
        /// viewchannel &lt;address&gt; &lt;name&gt;: joins the view channel on the MQTT broker at
        /// 127.0.0.1:1883, prints each message from the others and each contact change, and sends
        /// each line typed: "@address text" to that station, "contacts" lists them, anything else
        /// to all. End of input or Ctrl-C leaves the channel.
        /// </summary>
        private static int ViewChannel(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: viewchannel <address> <name>");
                return 2;
            }
            string address = args[1];
            VCClient client = VCClient.Instance;
            Check(client.Initialize(new Dictionary<string, string>
            {
                { "Name", args[2] }, { "Description", "example station" }, { "Address", address },
                { "MqttServerAddress", "127.0.0.1" }, { "MqttServerPort", "1883" }, { "WaitThreadEndToMs", "2000" },
                { "MessageTopic", "mirora/viewchannel/messages" }, { "AnnouncementTopic", "mirora/viewchannel/announcements" }
            }));
            Console.WriteLine("joined as {0} ({1})", args[2], address);
            // Ctrl-C disposes the client from the handler, and because the event is not cancelled
            // the process then ends.
            Console.CancelKeyPress += (sender, e) => client.Dispose();
            client.MessageReceived += (sender, e) =>
            {
                // Messages whose sender is this station's own address are not printed.
                if (e.Message.Sender != address)
                    Console.WriteLine("{0} -> {1} [{2} {3}] {4}", e.Message.Sender, string.Join(",", e.Message.Receivers),
                        e.Message.Severity, e.Message.ContentType, e.Message.Content);
            };

            var known = new Dictionary<string, IContact>();
            // Polls every 250 ms from the start and compares with the last list. With known {A, B}
            // and contacts {B, C}, it prints + C and - A, and known becomes {B, C}. Two contacts
            // sharing an address would make ToDictionary throw.
            Timer watch = new Timer(state =>
            {
                IList<IContact> contacts;
                if (!client.GetAllContacts(out contacts).IsSuccess)
                    return;
                lock (known)
                {
                    foreach (IContact c in contacts.Where(c => !known.ContainsKey(c.Address)))
                        Console.WriteLine("+ contact {0} ({1}): {2}", c.Name, c.Address, c.Description);
                    foreach (string gone in known.Keys.Except(contacts.Select(c => c.Address)).ToList())
                        Console.WriteLine("- contact {0} ({1})", known[gone].Name, gone);
                    known = contacts.ToDictionary(c => c.Address);
                }
            }, null, 0, 250);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                IList<IContact> contacts;
                IContact contact;
                // If GetAllContacts fails, the line "contacts" falls through and is broadcast as
                // text.
                if (line == "contacts" && client.GetAllContacts(out contacts).IsSuccess)
                    Console.WriteLine(string.Join(Environment.NewLine, contacts.Select(c => "  " + c)));
                else if (line.StartsWith("@") && line.Contains(' '))
                {
                    // "@bob hello world" gives to = "bob" and text = "hello world", and the
                    // Contains check above ensures IndexOf finds a space.
                    string to = line.Substring(1, line.IndexOf(' ') - 1), text = line.Substring(to.Length + 2);
                    MessageSeverities severity;
                    MessageContentTypes type;
                    text = Kind(text, out severity, out type);
                    // A known contact is sent to as an IContact, while an unknown address is still
                    // tried as a plain address string.
                    Check(client.GetContactByAddress(to, out contact).IsSuccess
                        ? client.SendMessage(new List<IContact> { contact }, severity, type, text)
                        : client.SendMessage(new List<string> { to }, severity, type, text));
                }
                else if (line.Length > 0)
                {
                    MessageSeverities severity;
                    MessageContentTypes type;
                    string text = Kind(line, out severity, out type);
                    Check(client.Broadcast(severity, type, text));
                }
            }
            // The timer is disposed first so it queues no further polls against the client being
            // disposed.
            watch.Dispose();
            MethodResult result = client.Dispose();
            Console.WriteLine("left: {0} {1}", result.ReturnCode, result.ReturnMessage);
            return result.IsSuccess ? 0 : 1;
        }

        /// <summary>
        /// A message's text after its leading severity and content-type words (the view channel's
        /// names, e.g. "CRITICAL", "IMAGE"); INFORMATION and TEXT when there are none.
        /// </summary>
        private static string Kind(string text, out MessageSeverities severity, out MessageContentTypes type)
        {
            severity = MessageSeverities.INFORMATION;
            type = MessageContentTypes.TEXT;
            while (true)
            {
                string[] words = text.Split(new[] { ' ' }, 2);
                // A single remaining word is always returned as the text, even when it is a
                // keyword. ANNOUNCEMENT stops the stripping before either enum is checked.
                if (words.Length < 2 || words[0] == "ANNOUNCEMENT")
                    return text;
                // Names are compared case-sensitively, so "critical" stays in the text.
                if (Enum.GetNames(typeof(MessageSeverities)).Contains(words[0]))
                    severity = Enum.Parse<MessageSeverities>(words[0]);
                else if (Enum.GetNames(typeof(MessageContentTypes)).Contains(words[0]))
                    type = Enum.Parse<MessageContentTypes>(words[0]);
                else
                    return text;
                text = words[1];
            }
        }
    }
}
