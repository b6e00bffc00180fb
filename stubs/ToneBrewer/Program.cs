// STAND-IN: starts one brewer stand-in (see Brewer.cs) from the command line.
using System;
using System.Threading;
using ToneBrewer;

if (args.Length < 4)
{
    Console.WriteLine("usage: ToneBrewer ADDRESS Touch03|TouchE NAME SERIALNUMBER [MANAGERADDRESS]");
    return 1;
}

Brewer brewer = args.Length > 4 ? new Brewer(args[0], args[1], args[2], args[3], args[4]) : new Brewer(args[0], args[1], args[2], args[3]);
brewer.Start();
Console.WriteLine($"{args[1]} brewer stand-in '{args[2]}' on {args[0]}, stop with Ctrl+C");
Thread.Sleep(Timeout.Infinite);
return 0;
