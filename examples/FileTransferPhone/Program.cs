// The host's part for the phone app on the stand-in Android: starts MainActivity and lets a person
// drive it from the terminal, printing the screen after each command and each toast, dialog,
// notification, ... as it appears.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android;
using FileTransfer;
using SkiaSharp;
using ZXing;
using ZXing.Rendering;

class Program
{
    /// <summary>
    /// Each command word here matches a case label in the switch in Main, so a new command needs
    /// both.
    /// </summary>
    const string Help = @"commands:
  screen                  show the screen
  tap ID [ROW]            tap a view (or a row of a list) by its id
  type ID TEXT            type into a text field
  menu [TITLE]            list the options menu, or choose an item
  tab N                   switch to tab N (0 files, 1 text)
  pick FILE...            pick files in the open file chooser (none: cancel)
  answer BUTTON           answer the open dialog
  camera IMAGE            show the open camera a QR image
  qr TEXT FILE            write a QR image of TEXT (as a computer screen would show it)
  back                    the back key
  net on|off              switch the phone's network
  wait SECONDS            wait
  quit";

    static void Main(string[] args)
    {
        // The first argument, when given, is the app folder; otherwise a folder under the temp
        // path is used.
        string appFolder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "FileTransferPhone");
        // Subscribed before Start, so whatever appears while MainActivity starts is printed too.
        Phone.Showing += line => Console.WriteLine(">> " + line);
        Phone.Start<MainActivity>(appFolder);
        Console.WriteLine("app folder: " + appFolder);
        Console.WriteLine(Help);
        Console.Write(Phone.Screen());
        string input;
        // The loop ends when input runs out (ReadLine returns null) or on quit.
        while ((input = Console.ReadLine()) != null)
        {
            // RemoveEmptyEntries drops repeated spaces, so rest and typed text are rejoined with
            // single spaces.
            string[] words = input.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            string rest = string.Join(" ", words.Skip(1));
            try
            {
                switch (words[0])
                {
                    case "quit": return;
                    case "screen": break;
                    // Without a row number, -1 is passed.
                    case "tap": Phone.Tap(words[1], words.Length > 2 ? int.Parse(words[2]) : -1); break;
                    // Everything from the third word on is typed, so "type name A B" types "A B".
                    case "type": Phone.Type(words[1], string.Join(" ", words.Skip(2))); break;
                    case "menu":
                        if (rest.Length == 0)
                        {
                            Console.WriteLine("menu: " + string.Join(" | ", Phone.Menu()));
                        }
                        else
                        {
                            Phone.Choose(rest);
                        }
                        break;
                    case "tab": Phone.Tab(int.Parse(rest)); break;
                    case "pick": Phone.Pick(words.Skip(1).ToArray()); break;
                    case "answer": Phone.Answer(rest); break;
                    case "camera": Phone.ShowToCamera(rest); break;
                    case "qr": WriteQr(words[1], words[2]); break;
                    case "back": Phone.Back(); break;
                    // Any word other than "on" turns the network off.
                    case "net": Phone.Online = rest == "on"; break;
                    // Fractional seconds are allowed: "wait 1.5" sleeps 1500 ms.
                    case "wait": Thread.Sleep((int)(double.Parse(rest) * 1000)); break;
                    // continue skips the pause and the screen print below.
                    default: Console.WriteLine(Help); continue;
                }
                // Gives the app a short moment to react before the screen is printed.
                Thread.Sleep(300);
                Console.Write(Phone.Screen());
            }
            catch (Exception e)
            {
                // A missing word, a bad number or an error from Phone is printed and the loop goes
                // on to the next command.
                Console.WriteLine("! " + e.Message);
            }
        }
    }

    /// <summary>
    /// Encodes the text as a 200 by 200 QR code, copies the pixel bytes straight into an SKBitmap
    /// and saves it as a PNG, replacing any file of that name.
    /// </summary>
    static void WriteQr(string text, string file)
    {
        var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } };
        PixelData pixels = writer.Write(text);
        using (var bitmap = new SKBitmap(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul))
        {
            // The raw copy needs the pixel array to have the bitmap's size and 4-byte-per-pixel
            // layout.
            System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        }
    }
}
