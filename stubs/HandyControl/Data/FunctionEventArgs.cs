// Stands in for HandyControl's FunctionEventArgs: the value an event hands on.
using System.Windows;

namespace HandyControl.Data
{
    public class FunctionEventArgs<T> : RoutedEventArgs
    {
        public FunctionEventArgs(T info)
        {
            Info = info;
        }

        public T Info { get; set; }
    }
}
