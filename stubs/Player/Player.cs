// Stand-in for the Unity player. It sets the player's values, loads the scene (a UICamera object with a Camera,
// a Driver object with GameLoader) and runs its frames until it is stopped. It stands in for touch input too:
// a line on standard input names a button's object, and the next frame clicks that button.
// Arguments such as InitPlatform.IsCDNDebug=true or InitMiniGame.AppId=2 set the build's static settings first.
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

static class Player
{
    static void Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        Application.version = "5.5.5";
        foreach (string arg in args)
        {
            string[] setting = arg.Split(new[] { '.', '=' }, 3);
            var field = typeof(GameLoader).Assembly.GetType(setting[0], true).GetField(setting[1]);
            field.SetValue(null, Convert.ChangeType(setting[2], field.FieldType));
        }

        var touches = new ConcurrentQueue<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                touches.Enqueue(line.Trim());
            }
        }) { IsBackground = true }.Start();

        new GameObject("UICamera").AddComponent<Camera>();
        new GameObject("Driver").AddComponent<GameLoader>();
        while (true)
        {
            string touched;
            if (touches.TryDequeue(out touched))
            {
                GameObject target = GameObject.Find(touched);
                Button button = target == null ? null : target.GetComponent<Button>();
                if (button == null)
                {
                    Debug.Log("No button named " + touched);
                }
                else
                {
                    button.onClick.Invoke();
                }
            }
            PlayerLoop.RunFrame();
            Thread.Sleep(33);
        }
    }
}
