// Does the COM client's part: there is no COM here, so the class is created with new.
// Usage: Example.exe HOST PORT USER [VALUE...], then one call a line on standard input: the
// operation's name and its values separated by "|".
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using KNmPcotiBD;
using KNmPcotiBD.ServiceReference;

namespace Example
{
    static class Program
    {
        static int Main(string[] args)
        {
            var kNmPcoti = new KNmPcoti();
            kNmPcoti.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            var login = kNmPcoti.ProgramLogin(args.Skip(2).ToArray<object>(), out dataOut, out error);
            Console.WriteLine("ProgramLogin -> " + Show(login) + "; " + Show(dataOut));
            if (login == 1)
            {
                Console.WriteLine(error);
                return 1;
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var values = line.Split('|');
                var method = typeof(KNmPcoti).GetMethod(values[0]);
                var parameters = method.GetParameters();
                var arguments = new object[parameters.Length];
                // The leading values fill the string and int parameters in order; the rest is the
                // data, or DBNull as a COM client sends for an empty variant. Where the contract
                // takes object, the data goes as one text: Mono can't send an object[] or DBNull there.
                int next = 1;
                var texts = parameters.Count(p => p.ParameterType == typeof(string) || p.ParameterType == typeof(int));
                var rest = values.Skip(1 + texts).ToArray<object>();
                var dataParameter = parameters.FirstOrDefault(p => !p.IsOut && (p.ParameterType == typeof(object) || p.ParameterType == typeof(object).MakeByRefType()));
                var sent = typeof(IKNmPcotiWCF).GetMethod(values[0]).GetParameters().FirstOrDefault(p => dataParameter != null && p.Name == dataParameter.Name);
                object data = sent != null && sent.ParameterType.Name.StartsWith("Object[]") ? (rest.Length > 0 ? rest : (object)DBNull.Value) : string.Join("|", rest);
                for (int i = 0; i < parameters.Length; i++)
                {
                    var type = parameters[i].ParameterType;
                    if (type == typeof(string))
                        arguments[i] = values[next++];
                    else if (type == typeof(int))
                        arguments[i] = int.Parse(values[next++]);
                    else if (parameters[i] == dataParameter)
                        arguments[i] = data;
                }

                try
                {
                    var result = method.Invoke(kNmPcoti, arguments);
                    var shown = parameters.Where(p => p.ParameterType.IsByRef).Select(p => p.Name + "=" + Show(arguments[p.Position]));
                    Console.WriteLine(values[0] + " -> " + string.Join("; ", new[] { Show(result) }.Concat(shown)));
                }
                catch (TargetInvocationException e) when (e.InnerException is COMException)
                {
                    Console.WriteLine("error: " + e.InnerException.Message);
                }
            }
            kNmPcoti.Dispose();
            return 0;
        }

        private static string Show(object value)
        {
            var array = value as object[];
            return array != null ? string.Join(",", array.Select(Show)) : Convert.ToString(value);
        }
    }
}
