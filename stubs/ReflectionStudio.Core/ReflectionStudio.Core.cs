// Stand-in of the screen framework that hosts the report screens: the screen base class,
// the status event dispatcher, the error tracer, the program path and the wait cursor,
// with only the members that the screens call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReflectionStudio.Core.Events;

namespace ReflectionStudio.Components.UserControls
{
    public class DocumentBase : UserControl
    {
        public string Title { get; set; }

        public virtual void SetUp(Dictionary<string, object> dicParamater)
        {
        }
    }
}

namespace ReflectionStudio.Core.Events
{
    public enum StatusEventType { Message, Success, STATUS_MESSAGE2, STATUS_BARUPDATE }

    public class EventDispatcher
    {
        public static readonly EventDispatcher Instance = new EventDispatcher();

        public event Action<string, StatusEventType> OnStatusChange;

        public void RaiseStatus(string message, StatusEventType type)
        {
            OnStatusChange?.Invoke(message, type);
        }
    }
}

namespace ReflectionStudio.Core
{
    public static class Tracer
    {
        public static void Error(string message, Exception ex)
        {
            Trace.TraceError(message + Environment.NewLine + ex);
        }
    }
}

namespace ReflectionStudio.Core.Helpers
{
    public static class PathHelper
    {
        public static string ApplicationPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }

    public class LongOperation : IDisposable
    {
        private FrameworkElement owner;
        private Cursor cursor;

        public LongOperation(FrameworkElement owner, string message)
        {
            this.owner = owner;
            cursor = owner.Cursor;
            owner.Cursor = Cursors.Wait;
            EventDispatcher.Instance.RaiseStatus(message, StatusEventType.Message);
        }

        public void Dispose()
        {
            owner.Cursor = cursor;
        }
    }
}
