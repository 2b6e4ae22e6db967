// Host: one run of the game under the engine stand-in. Sets the data folder, installs the
// stand-ins, builds the login scene, and carries out the commands a player or the phone gives,
// returning what each printed. Unity's part, and no more: no game logic.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	/// <summary>
	/// Holds one run's state: the lines printed since the last Take, a count of scene builds, and
	/// the quit flag that Program checks after each Run.
	/// </summary>
	public class HostSession
	{
		/// <summary>
		/// Collects every printed line, including the engine's reports and exceptions; Take empties
		/// it, so each Run returns only what its own command produced.
		/// </summary>
		readonly StringBuilder output = new StringBuilder();

		/// <summary>
		/// The SceneBuilder callback increments this on each build. Run reads it before a command
		/// and compares it afterwards, so loading the same scene again still counts as a load.
		/// </summary>
		int scenesBuilt;

		/// <summary>What the start printed (reports and exceptions while the login scene came up).</summary>
		public string StartOutput { get; private set; }

		/// <summary>
		/// Only the quit command sets this; Program stops reading input once it is true.
		/// </summary>
		public bool Quit { get; private set; }

		/// <param name="dataFolder">The phone's storage (Application.persistentDataPath); null: env GAME_DATA, else ./data.</param>
		public HostSession(string dataFolder = null)
		{
			// A non-null folder, even an empty one, skips GAME_DATA. An empty result from either
			// source becomes the relative folder data.
			var data = dataFolder ?? Environment.GetEnvironmentVariable("GAME_DATA");
			if (string.IsNullOrEmpty(data))
				data = "data";
			// The folder is resolved against the current directory, so a later change of directory
			// doesn't move the data. CreateDirectory does nothing when the folder already exists.
			data = Path.GetFullPath(data);
			Directory.CreateDirectory(data);
			EngineHost.DataPath = data;
			EngineHost.Reset();
			// Sending reports and exceptions to Print makes them part of whatever the current
			// command returns. Describe flattens each exception to one line.
			EngineHost.Report = line => Print(line);
			EngineHost.ExceptionReported = ex => Print(Describe(ex));

			Stubs.Server.WebServers.Install();
			// The servers' clock runs with the run's frames and pauses (contest countdowns follow `wait`).
			var started = DateTime.UtcNow;
			// The lambda reads the time on each call. With realtimeSinceStartup at 90, the servers
			// see the start instant plus 90 seconds.
			Stubs.Server.WebServers.Clock = () => started.AddSeconds(Time.realtimeSinceStartup);
			Stubs.GameSparksBackend.Install();
			Stubs.Services.ServiceStubs.Install();

			// Every build through this hook increments scenesBuilt, which is how Run notices scene
			// loads that the scripts start.
			EngineHost.SceneBuilder = name =>
			{
				Scenes.Build(name);
				scenesBuilt++;
			};
			// Prefabs are registered before the first scene loads, so that scene's scripts can
			// already load them.
			Prefabs.Register();
			EngineHost.LoadFirstScene(Scenes.Login);
			Print("scene " + EngineHost.ActiveSceneName);
			// One frame runs before the start output is taken, so reports from that frame end up
			// in StartOutput.
			Frame();
			StartOutput = Take();
		}

		/// <summary>Carries out one command line and returns what it printed.</summary>
		public string Run(string commandLine)
		{
			// A null line counts as empty. Empty or blank lines print nothing and return an empty
			// string.
			var line = (commandLine ?? string.Empty).Trim();
			if (line.Length == 0)
				return string.Empty;
			// The verb is everything up to the first space, and the rest is trimmed at both ends
			// only. For example, "type Canvas/X  hi" gives the verb type and the rest "Canvas/X
			// hi", inner spaces kept.
			var space = line.IndexOf(' ');
			var verb = space < 0 ? line : line.Substring(0, space);
			var rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
			var built = scenesBuilt;
			try
			{
				switch (verb)
				{
					case "tap":
						Tap(rest);
						break;
					case "click":
						Click(rest);
						break;
					case "type":
						TypeText(rest);
						break;
					case "toggle":
						SetToggle(rest);
						break;
					case "key":
						// Key names are matched to KeyCode members without regard to case. A name
						// that matches none throws, and the catch below prints it as an error.
						EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
						Print("pressed " + rest);
						Frame();
						break;
					case "wait":
						// Seconds parses with the invariant culture, so 2.5 means two and a half
						// seconds on any machine. wait prints only after the time has passed,
						// while pause prints both before and after.
						EngineHost.Wait(Seconds(rest));
						Print("waited " + rest + " s");
						break;
					case "pause":
						Print("paused " + rest + " s");
						EngineHost.Pause(Seconds(rest));
						Print("resumed");
						Frame();
						break;
					case "beacon":
						iBeaconReceiver.BeaconInRange(rest);
						Print("beacon " + rest + " in range");
						Frame();
						break;
					case "add":
						Add(rest);
						break;
					case "set":
						SetMember(rest);
						break;
					case "get":
						GetMember(rest);
						break;
					case "show":
						Show(rest);
						break;
					case "screen":
						Screen();
						break;
					case "quit":
						Quit = true;
						Print("bye");
						break;
					default:
						// An unknown verb is not an error: it prints the list of verbs and changes
						// nothing.
						Print("unknown command: " + verb + " (tap, click, type, toggle, key, wait, pause, beacon, add, set, get, show, screen, quit)");
						break;
				}
			}
			catch (Exception e)
			{
				// a command the host could not carry out (bad path, type, argument)
				Print("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException.Message : e.Message));
			}
			// a scene the scripts loaded (or loaded again) during the command
			if (scenesBuilt != built)
				Print("scene " + EngineHost.ActiveSceneName);
			// The scene check above runs after the catch, so a scene loaded by a command that then
			// failed is still reported. This returns the command's output and leaves the buffer
			// empty.
			return Take();
		}

		// ---------------------------------------------------------------- commands

		/// <summary>tap Type.Method [args]: a scene button wired to that public method.</summary>
		void Tap(string rest)
		{
			// Words are split on spaces and tabs. The first word is Type.Method; the others are
			// candidate arguments.
			var words = Split(rest);
			if (words.Count == 0)
				throw new ArgumentException("tap Type.Method [args]");
			string typeName, methodName;
			SplitMember(words[0], out typeName, out methodName);
			var type = ComponentType(typeName);
			// Kit.Live prefers a component on an active object and falls back to one on an
			// inactive object.
			var target = Kit.Live(type);
			if (target == null)
				throw new InvalidOperationException("no " + typeName + " in the scene");
			var args = words.Skip(1).ToList();
			// Only public instance methods that are not generic are candidates, so static and
			// private methods can't be tapped.
			var candidates = type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.Where(m => m.Name == methodName && !m.IsGenericMethod).ToList();
			if (candidates.Count == 0)
				throw new MissingMethodException(typeName, methodName);
			MethodInfo method = null;
			object[] values = null;
			string lastError = null;
			// Overloads are tried nearest in parameter count first. With two argument words,
			// methods of 2, 3 and 0 parameters are tried in that order, and the first whose
			// arguments all convert wins.
			foreach (var m in candidates.OrderBy(m => Math.Abs(m.GetParameters().Length - args.Count)))
			{
				try
				{
					// The raw rest is the text after the Type.Method word with its spaces kept;
					// Arguments uses it for a single string parameter.
					values = Arguments(m.GetParameters(), args, rest.Substring(words[0].Length).Trim());
					method = m;
					break;
				}
				catch (Exception e)
				{
					// Only the last failure's message is kept, and it is the one reported when no
					// overload fits.
					lastError = e.Message;
				}
			}
			if (method == null)
				throw new ArgumentException("arguments don't fit " + typeName + "." + methodName + ": " + lastError);
			object result = null;
			bool done = false;
			// done becomes true only once the invocation returns. A call that doesn't finish
			// prints the bare tapped line without a result.
			EngineHost.Call(() =>
			{
				result = Kit.Invoke(method, target, values);
				done = true;
			});
			// Methods returning void or an IEnumerator print no result. Any other return value is
			// shown through Kit.Show.
			if (done && method.ReturnType != typeof(void) && !typeof(System.Collections.IEnumerator).IsAssignableFrom(method.ReturnType))
				Print("tapped " + typeName + "." + methodName + " -> " + Kit.Show(result));
			else
				Print("tapped " + typeName + "." + methodName);
			Frame();
		}

		/// <summary>
		/// Maps argument words to parameters in order, and missing trailing ones take their
		/// defaults. For example, (int n, bool b = false) with "3" gives [3, false]. A failed
		/// conversion or a missing required argument throws, which lets Tap try the next overload.
		/// </summary>
		static object[] Arguments(ParameterInfo[] parameters, List<string> args, string rawRest)
		{
			// one text parameter takes the rest of the line, spaces and all
			if (parameters.Length == 1 && parameters[0].ParameterType == typeof(string) && args.Count > 1)
				return new object[] { rawRest };
			if (args.Count > parameters.Length)
				throw new ArgumentException("too many arguments");
			var values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				if (i < args.Count)
					values[i] = Kit.Convert(args[i], parameters[i].ParameterType);
				else if (parameters[i].HasDefaultValue)
					values[i] = parameters[i].DefaultValue;
				else
					throw new ArgumentException("missing " + parameters[i].Name);
			}
			return values;
		}

		/// <summary>click path: taps the Button at path (a hidden or disabled one does nothing).</summary>
		void Click(string path)
		{
			// Object throws for a path that matches nothing. Kit.Find looks only at that object's
			// own components, not its children's.
			var go = Object(path);
			var button = Kit.Find<Button>(go);
			if (button == null)
				throw new InvalidOperationException("no Button at " + path);
			bool pressed = false;
			EngineHost.Call(() => pressed = button.Press());
			Print(pressed ? "clicked " + path : "can't click (hidden or not interactable): " + path);
			Frame();
		}

		/// <summary>type path text: the InputField at path (or its Field child, for a form field) gets that text.</summary>
		void TypeText(string rest)
		{
			// Only the first space separates the path from the text, so the text keeps its inner
			// spaces: "type A/B John Smith" types "John Smith". A path with no text types an empty
			// string.
			var space = rest.IndexOf(' ');
			var path = space < 0 ? rest : rest.Substring(0, space);
			var text = space < 0 ? string.Empty : rest.Substring(space + 1);
			var go = Object(path);
			var field = Kit.Find<InputField>(go);
			if (field == null)
			{
				// A form field built by Scenes.Field keeps its InputField on a child named Field,
				// so the path of the form field itself also works.
				var child = Kit.FindChild(go, "Field");
				field = child == null ? null : Kit.Find<InputField>(child);
			}
			if (field == null)
				throw new InvalidOperationException("no InputField at " + path);
			bool typed = false;
			EngineHost.Call(() => typed = field.Type(text));
			// When the field's text afterwards differs from what was typed, the message quotes
			// what the field now holds.
			Print(typed ? "typed " + path + (field.text != text ? " (the field took \"" + field.text + "\")" : string.Empty) : "can't type (hidden or not interactable): " + path);
			Frame();
		}

		/// <summary>toggle path on|off.</summary>
		void SetToggle(string rest)
		{
			var words = Split(rest);
			// The command needs exactly two words. Kit.ParseBool accepts on/off, true/false,
			// yes/no and 1/0 in any case, and throws on anything else.
			if (words.Count != 2)
				throw new ArgumentException("toggle path on|off");
			var toggle = Kit.Find<Toggle>(Object(words[0]));
			if (toggle == null)
				throw new InvalidOperationException("no Toggle at " + words[0]);
			var on = Kit.ParseBool(words[1]);
			bool set = false;
			EngineHost.Call(() => set = toggle.Set(on));
			Print(set ? "toggled " + words[0] + " " + (on ? "on" : "off") : "can't toggle (hidden or not interactable): " + words[0]);
			Frame();
		}

		/// <summary>add Type: a new object with that component.</summary>
		void Add(string typeName)
		{
			var type = ComponentType(typeName);
			// Abstract types and types that are not components are refused before anything is
			// created.
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
				throw new ArgumentException(typeName + " is not a component");
			GameObject go = null;
			EngineHost.Call(() =>
			{
				// The new root is named after the type. Its path is printed only if the creation
				// actually ran.
				go = new GameObject(type.Name);
				go.AddComponent(type);
			});
			Print("added " + type.Name + (go != null ? " at " + Kit.PathOf(go) : string.Empty));
			Frame();
		}

		/// <summary>set Type.field value: an inspector edit.</summary>
		void SetMember(string rest)
		{
			var space = rest.IndexOf(' ');
			if (space < 0)
				throw new ArgumentException("set Type.field value");
			string typeName, member;
			SplitMember(rest.Substring(0, space), out typeName, out member);
			var text = rest.Substring(space + 1).Trim();
			var type = ComponentType(typeName);
			// An inspector edit: only a scene component's members (the store's paid switch is the tests' alone).
			if (!typeof(Component).IsAssignableFrom(type))
				throw new ArgumentException(typeName + " is not a component");
			// The search covers public and non-public, instance and static members;
			// FlattenHierarchy also reaches static members declared on base classes.
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
			var field = type.GetField(member, flags);
			// A field of that name wins. A property is considered only when no field matches, and
			// it needs a setter, which may be private.
			var prop = field == null ? type.GetProperty(member, flags) : null;
			if (field == null && (prop == null || prop.GetSetMethod(true) == null))
				throw new MissingMemberException(typeName, member);
			var isStatic = field != null ? field.IsStatic : prop.GetSetMethod(true).IsStatic;
			// Static members need no instance. Instance members are set on the component that
			// Kit.Live picks.
			var target = isStatic ? null : Kit.Live(type);
			if (!isStatic && target == null)
				throw new InvalidOperationException("no " + typeName + " in the scene");
			// Kit.Convert turns the text into the member's declared type. For example, "on" sets a
			// bool, and a path sets a GameObject or component reference.
			var value = Kit.Convert(text, field != null ? field.FieldType : prop.PropertyType);
			if (field != null)
				field.SetValue(target, value);
			else
				prop.SetValue(target, value);
			Print(typeName + "." + member + " = " + Kit.Show(value));
			Frame();
		}

		/// <summary>get Type.member: a field, property or parameterless method, read back.</summary>
		void GetMember(string rest)
		{
			string typeName, member;
			SplitMember(rest.Trim(), out typeName, out member);
			var type = ComponentType(typeName);
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
			var field = type.GetField(member, flags);
			var prop = field == null ? type.GetProperty(member, flags) : null;
			// With neither a field nor a property of that name, the first parameterless method of
			// that name is called, so get can also read a computed value.
			var method = field == null && prop == null ? type.GetMethods(flags).FirstOrDefault(m => m.Name == member && m.GetParameters().Length == 0) : null;
			if (field == null && prop == null && method == null)
				throw new MissingMemberException(typeName, member);
			var isStatic = field != null ? field.IsStatic : prop != null ? prop.GetGetMethod(true).IsStatic : method.IsStatic;
			var target = isStatic ? null : Kit.Live(type);
			if (!isStatic && target == null)
				throw new InvalidOperationException("no " + typeName + " in the scene");
			object value = null;
			EngineHost.Call(() => value = field != null ? field.GetValue(target) : prop != null ? prop.GetValue(target) : Kit.Invoke(method, target));
			Print(typeName + "." + member + " = " + Kit.Show(value));
		}

		/// <summary>show path: that object's state (active, text, sprite, interactable, value) and its components.</summary>
		void Show(string path)
		{
			var go = Object(path);
			// Transform is left out of the list because every object carries one.
			var names = Kit.Components(go).Where(c => !(c is Transform)).Select(c => c.GetType().Name).ToList();
			Print(Kit.PathOf(go) + ": " + UIState.Describe(go) + (names.Count > 0 ? " components=" + string.Join(",", names) : string.Empty));
		}

		/// <summary>screen: path: text for every non-empty Text (and typed-in field) on an active object.</summary>
		void Screen()
		{
			int count = 0;
			// Walks every object, roots first and depth first, skipping objects that are inactive
			// in the hierarchy.
			foreach (var go in Kit.All())
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (var c in Kit.Components(go))
				{
					string text = null;
					var t = c as Text;
					// A disabled Text counts as having no text.
					if (t != null && t.enabled)
						text = t.text;
					var input = c as InputField;
					if (input != null)
						text = input.contentType == InputField.ContentType.Password && !string.IsNullOrEmpty(input.text) ? new string('*', input.text.Length) : input.text;
					if (string.IsNullOrEmpty(text))
						continue;
					Print(Kit.PathOf(go) + ": " + OneLine(text));
					count++;
				}
			}
			// The count covers every printed text. With none, the screen reports that it is empty.
			if (count == 0)
				Print("(nothing on screen)");
		}

		// ---------------------------------------------------------------- plumbing

		void Frame()
		{
			EngineHost.Frame();
		}

		void Print(string line)
		{
			// Print and Take lock the same builder, so a line appended from another thread lands
			// wholly before or wholly after a Take.
			lock (output)
				output.Append(line).Append('\n');
		}

		string Take()
		{
			lock (output)
			{
				var text = output.ToString();
				output.Clear();
				return text;
			}
		}

		static string Describe(Exception ex)
		{
			// Unwraps reflection and aggregate wrappers down to the exception that was actually
			// thrown, as long as an inner one exists.
			while ((ex is TargetInvocationException || ex is AggregateException) && ex.InnerException != null)
				ex = ex.InnerException;
			// The first non-blank line of the stack trace is appended in parentheses as the place
			// of the throw. With no stack trace, only the type and message are printed.
			var where = (ex.StackTrace ?? string.Empty).Split('\n').Select(s => s.Trim()).FirstOrDefault(s => s.Length > 0);
			return "EXCEPTION " + ex.GetType().Name + ": " + OneLine(ex.Message) + (where == null ? string.Empty : " (" + where + ")");
		}

		/// <summary>
		/// The path is trimmed and resolved by EngineHost.FindPath. No match throws, and Run turns
		/// that into an error line.
		/// </summary>
		static GameObject Object(string path)
		{
			var go = EngineHost.FindPath(path.Trim());
			if (go == null)
				throw new ArgumentException("no object at " + path);
			return go;
		}

		static Type ComponentType(string name)
		{
			var type = Kit.TypeByName(name);
			if (type == null)
				throw new ArgumentException("no type " + name);
			return type;
		}

		static void SplitMember(string text, out string type, out string member)
		{
			// Splits at the last dot, so "Ns.Type.member" gives the type "Ns.Type". A missing,
			// leading or trailing dot throws.
			var dot = text.LastIndexOf('.');
			if (dot <= 0 || dot == text.Length - 1)
				throw new ArgumentException("expected Type.member, got " + text);
			type = text.Substring(0, dot);
			member = text.Substring(dot + 1);
		}

		static List<string> Split(string text)
		{
			return text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}

		static float Seconds(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}

		static string OneLine(string text)
		{
			// Drops carriage returns and writes line feeds as the two characters \n, so one
			// printed entry stays on one output line.
			return (text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", "\\n");
		}

		static string Lower(bool value)
		{
			return value ? "true" : "false";
		}
	}
}
