/*
 * Console demo of the plugin over in-memory hosts: seeds the SailPlay stub with two guests and two
 * promo codes, wires one FrontHost in as plugin operations and notifications, and opens order 1.
 * Then, for each input line, it either calls LoyaltyCheckIn or raises a barcode scan, and prints
 * the order's client and external data.
 */
using System.Text;
using Newtonsoft.Json;
using Plugin.App;
using Resto.Front.Api;
using SailPlay;

using var server = new SailPlayServer("http://127.0.0.1:5080/");
server.Guests.Add(new Guest { Id = 1, Phone = "79991234567" });
server.Guests.Add(new Guest { Id = 2, Phone = "79997654321", CardNumber = "1000200030" });
server.Promocodes["WELCOME"] = true;
server.Promocodes["SUMMER"] = false;
var front = new FrontHost();
// Both are set before the plugin is built, because its constructor reads them.
PluginContext.Operations = front;
PluginContext.Notifications = front;
using var plugin = new SailPlayPlugin();
var order = front.CreateOrder(1);
Console.WriteLine("Order №1 is open. Type a scanned barcode, or: checkin VALUE");
while (Console.ReadLine() is { } line)
{
    if (line.StartsWith("checkin "))
        Console.WriteLine("Answer: " + Encoding.UTF8.GetString(front.CallExternalOperation("YandexQuickPay", "LoyaltyCheckIn",
            Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { LoyaltyValue = line.Substring(8), OrderId = order.Id })))));
    else
        Console.WriteLine(front.Scan(line, order) ? "Handled" : "Not handled");
    Console.WriteLine($"Order client: {order.Client?.Id}");
    foreach (var (key, value) in order.ExternalData)
        Console.WriteLine($"  {key}={value}");
}
