// Example of the ToneInterface library: lists the brewers that announce themselves, with the
// recipe in each of their four slots.
using System;
using System.Threading;
using ToneInterface;
using ToneInterface.Touch03;
using ToneInterface.TouchE;

DeviceManager deviceManager = new DeviceManager();
deviceManager.Start();
Thread.Sleep(3000);

var devices = deviceManager.ToneDevices;
Console.WriteLine(devices.Count + " brewer(s) found");
foreach (ToneDevice device in devices)
{
    Console.WriteLine($"{device.DeviceType} '{device.Name}', serial number {device.SerialNumber}, IP address {device.IpAddress}");
    for (int slot = 0; slot < 4; slot++)
    {
        Touch03Recipe recipe = device is Touch03 touch03 ? touch03.GetRecipe(slot) : ((TouchE)device).GetRecipe(slot);
        Console.WriteLine($"  slot {slot}: {(recipe == null ? "empty" : recipe.Name)}");
    }
}

deviceManager.Stop();
