namespace ScheduleEditorClient
{
    using System;
    using System.Reflection;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Tcp;
    using IxmeZo.Mseries.ScheduleEditor;

    /// <summary>
    /// A remoting client of the schedule editor: makes one IScheduleEditor call with the given
    /// arguments and prints what comes back, then the value of each ref argument as name=value.
    /// Usage: ScheduleEditorClient.exe url method [arguments...]
    /// e.g. ScheduleEditorClient.exe tcp://127.0.0.1:18371/ScheduleEditor.rem GetEventXml 1
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            ChannelServices.RegisterChannel(new TcpClientChannel(), false);
            IScheduleEditor editor = (IScheduleEditor)Activator.GetObject(typeof(IScheduleEditor), args[0]);
            MethodInfo method = typeof(IScheduleEditor).GetMethod(args[1]);
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
                values[i] = type == typeof(object) ? args[i + 2] : Convert.ChangeType(args[i + 2], type);
            }
            try
            {
                object result = method.Invoke(editor, values);
                if (method.ReturnType != typeof(void))
                    Console.WriteLine(result);
                for (int i = 0; i < parameters.Length; i++)
                    if (parameters[i].ParameterType.IsByRef)
                        Console.WriteLine("{0}={1}", parameters[i].Name, values[i]);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("{0}: {1}", e.InnerException.GetType().Name, e.InnerException.Message);
                return 1;
            }
        }
    }
}
