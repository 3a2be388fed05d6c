/*
 * Runs a ConnectionManager built from settings.json until Enter is pressed, then disposes it.
 */
using Microsoft.Extensions.Configuration;
using gspro_r10;

using var connectionManager = new ConnectionManager(new ConfigurationBuilder().AddJsonFile("settings.json").Build());
Console.WriteLine("Press Enter to quit.");
Console.ReadLine();
