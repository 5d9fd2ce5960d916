// The start: loads the scene, runs its first frame, then runs the commands read from standard
// input, one a line, until the input ends or the game quits. An optional first argument seeds Random.
using UnityEngine;

if (args.Length > 0)
    Random.InitState(int.Parse(args[0]));
var host = new Host();
System.Console.Write(host.Show());
string line;
while (!Application.quitRequested && (line = System.Console.ReadLine()) != null)
    System.Console.Write(host.Run(line));
