using System;
using System.Collections.Generic;

namespace ToolboxCommon.Notifications
{
    /// <summary>
    /// What a toast or one of its buttons does when clicked. An action travels to SyreVex and back in a
    /// toast's link as a dictionary: its type under "type" and its own values.
    /// </summary>
    public class BaseButtonAction
    {
        const string TypeKey = "type";

        /// <summary>An action that does nothing.</summary>
        public static BaseButtonAction Empty { get; } = new BaseButtonAction();

        public virtual void execute()
        {
        }

        public object serialize()
        {
            var type = GetType();
            var values = new Dictionary<string, object> { { TypeKey, type.FullName + ", " + type.Assembly.GetName().Name } };
            save(values);
            return values;
        }

        protected virtual void save(Dictionary<string, object> values)
        {
        }

        protected virtual void load(Dictionary<string, object> values)
        {
        }

        /// <summary>The action <see cref="serialize"/> wrote; <see cref="Empty"/> when it names no known action.</summary>
        public static BaseButtonAction fromDictionary(Dictionary<string, object> values)
        {
            try
            {
                var type = values != null && values.TryGetValue(TypeKey, out object name) ? Type.GetType(name as string) : null;
                if (type == null || !typeof(BaseButtonAction).IsAssignableFrom(type))
                    return Empty;
                var action = (BaseButtonAction)Activator.CreateInstance(type, true);
                action.load(values);
                return action;
            }
            catch (Exception e)
            {
                Logging.LOG("Unknown notification action: " + e.Message);
                return Empty;
            }
        }

        protected static string getString(Dictionary<string, object> values, string key)
            => values.TryGetValue(key, out object value) ? value as string : null;
    }
}
