// Stand-in for the host's API (Soneta.Business.App: the worker engine), written for this add-on's example host and tests; not the product.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using Soneta.Types;

namespace Soneta.Business.App
{
    /// <summary>
    /// Loads the add-on's [assembly: Worker] registrations, calls the login listeners at login and runs actions by caption.
    /// </summary>
    public class WorkerEngine
    {
        private const string Wybrane = "wybrane";
        private readonly List<WorkerAttribute> workers;

        public WorkerEngine(params Assembly[] addOns)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            workers = addOns.SelectMany(a => a.GetCustomAttributes<WorkerAttribute>()).ToList();
            if (!Trace.Listeners.OfType<HostTraceListener>().Any())
                Trace.Listeners.Add(new HostTraceListener());
        }

        /// <summary>Logs in and calls every registered login listener.</summary>
        public Login Login(Database database, string userName)
        {
            var login = new Login(database, userName);
            foreach (var worker in workers.Where(w => typeof(ILoginListener).IsAssignableFrom(w.WorkerType)))
            {
                var listener = (ILoginListener)Activator.CreateInstance(worker.WorkerType);
                using (var session = login.CreateSession(false, false))
                    listener.BeforeLogin(session);
                listener.AfterLogin(login);
            }
            return login;
        }

        /// <summary>
        /// Runs the action with the caption on the session. Arguments are Name=Value: wybrane=code,code chooses the rows of the
        /// worker's target type; a name of the worker's own [Context] property sets it (Okres=2024-03-01..2024-03-31); other names
        /// fill its params class. A worker whose [Context] takes a single row of its target type runs once for each chosen row;
        /// IsVisible is asked once, on the whole selection. Gives back what the (last) action returns.
        /// </summary>
        public object Run(Session session, string caption, params string[] arguments)
        {
            var (registration, action) = workers
                .SelectMany(w => w.WorkerType.GetMethods().Select(m => (w, m, a: m.GetCustomAttribute<ActionAttribute>())))
                .Where(x => x.a?.Caption == caption).Select(x => (x.w, x.m)).FirstOrDefault();
            if (action == null)
                throw new ArgumentException($"Nieznana akcja: {caption}");

            var values = arguments.Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : "", StringComparer.OrdinalIgnoreCase);
            var selected = values.TryGetValue(Wybrane, out var codes)
                ? codes.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(c => FindRow(session, registration.DataType, c)).ToArray()
                : [];

            var properties = registration.WorkerType.GetProperties().Where(p => p.IsDefined(typeof(ContextAttribute))).ToArray();
            var perRow = properties.Any(p => p.PropertyType == registration.DataType);
            var isVisible = registration.WorkerType.GetMethod("IsVisible" + action.Name);
            object result = null;
            for (var i = 0; i < (perRow ? Math.Max(selected.Length, 1) : 1); i++)
            {
                var context = new Context(session);
                context.Set(typeof(INavigatorContext), new NavigatorContext(selected), false);
                if (selected.Length > 0)
                    context.Set(selected[i]);

                var worker = Activator.CreateInstance(registration.WorkerType);
                foreach (var property in properties)
                {
                    property.SetValue(worker, values.TryGetValue(property.Name, out var own)
                        ? Convert(session, own, property.PropertyType)
                        : Resolve(context, property.PropertyType, selected, values));
                }

                if (i == 0 && isVisible != null && !(bool)Invoke(isVisible, worker, isVisible.GetParameters().Select(p => Resolve(context, p.ParameterType, selected, values)).ToArray()))
                    throw new InvalidOperationException($"Akcja \"{caption}\" nie jest dostępna dla wybranych wierszy");

                result = Invoke(action, worker, []);
            }
            return result;
        }

        private static object Invoke(MethodInfo method, object target, object[] arguments)
        {
            try
            {
                return method.Invoke(method.IsStatic ? null : target, arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static object Resolve(Context context, Type type, Row[] selected, Dictionary<string, string> values)
        {
            if (type == typeof(Context))
                return context;
            if (type.IsArray && typeof(Row).IsAssignableFrom(type.GetElementType()))
            {
                var rows = selected.Where(type.GetElementType().IsInstanceOfType).ToArray();
                var array = Array.CreateInstance(type.GetElementType(), rows.Length);
                rows.CopyTo(array, 0);
                return array;
            }
            if (typeof(ContextBase).IsAssignableFrom(type))
            {
                var parameters = Activator.CreateInstance(type, context);
                foreach (var property in type.GetProperties().Where(p => p.CanWrite && values.ContainsKey(p.Name)))
                    property.SetValue(parameters, Convert(context.Session, values[property.Name], property.PropertyType));
                return parameters;
            }
            return context[type, false];
        }

        /// <summary>Text, numbers, bool, Date, Time, FromTo (from..to), enums by name, and rows by code, number or name.</summary>
        private static object Convert(Session session, string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(Date))
                return Date.Parse(text);
            if (type == typeof(Time))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture) is var t ? new Time((int)t.TotalHours, t.Minutes) : Time.Zero;
            if (type == typeof(FromTo))
                return text.Split("..") is [var from, var to] ? new FromTo(Date.Parse(from), Date.Parse(to)) : throw new FormatException($"Okres {text}: od..do");
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (typeof(Row).IsAssignableFrom(type))
                return FindRow(session, type, text);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static readonly string[] Names = ["Kod", "Numer", "Nazwa", "Symbol"];

        private static Row FindRow(Session session, Type type, string name) =>
            session.Tables[type].Rows.FirstOrDefault(r => Names.Select(n => type.GetProperty(n)?.GetValue(r)?.ToString()).Contains(name))
            ?? throw new ArgumentException($"Nie znaleziono {type.Name} \"{name}\"");

        private sealed class NavigatorContext(Row[] rows) : INavigatorContext
        {
            public object SelectedRows { get; } = rows.Cast<object>().ToArray();
        }

        /// <summary>Trace output goes to the console as "category: message".</summary>
        private sealed class HostTraceListener : TraceListener
        {
            public override void Write(string message) => Console.Write(message);
            public override void WriteLine(string message) => Console.WriteLine(message);
            /// <summary>
            /// Unlike the base TraceListener, which writes "category: message" without a line
            /// break, this override ends the line.
            /// </summary>
            public override void Write(string message, string category) => Console.WriteLine($"{category}: {message}");
        }
    }
}
