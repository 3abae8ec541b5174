/*
 * Sends exceptions and events to AppCenterManager. When debug mode is on, it also shows them to
 * the user as message boxes or toasts and prepends them to a debug log saved in the app settings.
 * All event variants end in LogEvent_Silence. The LogDebug helpers wrap a title and message as one
 * property of a "Debug" event. ShowLog displays the stored log and lets the user clear it or
 * toggle self-host mode.
 */
namespace Music;

public static class Logger
{
    public static void LogException(this Exception e, params (string Key, string Value)[] properties)
    {
        LogException(e, null, properties);
    }
    
    public static void LogException(this Exception e, (string Name, byte[]? Value)? binary, params (string Key, string Value)[] properties)
    {
        // ToDictionary throws on duplicate keys, so property keys passed here must be unique.
        AppCenterManager.LogError(e, binary, properties.ToDictionary(k => k.Key, v => v.Value));

        if (AppSettingsData.DebugEnabled)
        {
            // Null-valued properties are left out of the debug text but are still sent to
            // AppCenterManager.
            var debugText = string.Join("\r\n", properties.Where(k => k.Value != null).Select(k => $"{k.Key}: {k.Value}"));
            $"{debugText}\r\n{e}".ShowDebugMessageBox();
        }
    }
    
    public static void LogException_Event(this Exception e, params (string Key, string Value)[] properties)
    {
        LogException_Event(e, null, properties);
    }
    
    public static void LogException_Event(this Exception e, (string Name, byte[]? Value)? binary, params (string Key, string Value)[] properties)
    {
        LogException(e, binary, properties);
        // An "Errors" event is only raised when properties were given.
        if (properties.Length > 0)
        {
            LogEvent_Silence("Errors", properties);
        }
    }

    public static void LogEvent(string title, params (string Key, string Value)[] properties)
    {
        LogEvent_Silence(title, properties);

        if (AppSettingsData.DebugEnabled)
        {
            var text = string.Join(", ", properties.Where(k => k.Value != null).Select(k => $"{k.Key}: {k.Value}"));
            $"[{title}] {text}".ShowDebugToast();
        }
    }

    public static void LogEvent_Message(string title, params (string Key, string Value)[] properties)
    {
        LogEvent_Silence(title, properties);

        if (AppSettingsData.DebugEnabled)
        {
            var text = string.Join(", ", properties.Where(k => k.Value != null).Select(k => $"{k.Key}: {k.Value}"));
            $"[{title}] {text}".ShowDebugMessageBox();
        }
    }

    public static void LogEvent_Silence(string title, params (string Key, string Value)[] properties)
    {
        AppCenterManager.LogEvent(title, properties.ToDictionary(k => k.Key, v => v.Value));
    }

    public static void LogDebug_Silence(this string title, string message)
    {
        LogEvent_Silence("Debug", (title, message));
    }
    
    public static void LogDebug(this string title, string message)
    {
        LogEvent("Debug", (title, message));
    }
    
    public static void LogDebug_Message(this string title, string message)
    {
        LogEvent_Message("Debug", (title, message));
    }
    
    public static void LogDebugError(string title, string message)
    {
        // The three error helpers differ only in the property key, and each shows a message box in
        // debug mode.
        LogEvent_Message("Debug", ("_Error", title + ": " + message));
    }
    
    public static void LogDebugExpectedError(this string title, string message)
    {
        LogEvent_Message("Debug", ("_ExpectedError", title + ": " + message));
    }

    public static void LogDebugUnexpectedError(string title, string message)
    {
        LogEvent_Message("Debug", ("_UnexpectedError", title + ": " + message));
    }

    public static void ShowDebugToast(this string message, bool useSnackbar = false)
    {
        if (AppSettingsData.DebugEnabled)
        {
            LogIfDebugEnabled(message);
            // The toast is marshalled to the UI thread; the call returns without waiting.
            UIManager.InvokeUIAsync(() => UIManager.ShowRetailToast(message, useSnackbar));
        }
    }

    public static void ShowDebugMessageBox(this string message)
    {
        if (AppSettingsData.DebugEnabled)
        {
            LogIfDebugEnabled(message);
            UIManager.InvokeUIAsync(async () => await UIManager.ShowRetailMessageBox(message));
        }
    }

    /// <summary>
    /// Prepends the message with the local time in H:m:s form, not zero-padded, for example "9:5:3
    /// text". Messages are dropped while the settings store is not loaded. The lock covers only the
    /// prepend, and the save happens after the lock is released.
    /// </summary>
    public static async void LogIfDebugEnabled(string message)
    {
        if (AppSettingsData.DebugEnabled)
        {
            if (AppSettingsData.Store.IsLoaded)
            {
                var data = AppSettingsData.Store.Instance;
                lock (data)
                {
                    data.DebugLog  = $"{DateTimeOffset.UtcNow.LocalDateTime.ToString("H:m:s", CultureInfo.InvariantCulture)} {message}\r\n{data.DebugLog}";
                }
                await AppSettingsData.Store.SaveAsync();
            }
        }
    }

    public static async Task<bool> ShowLog()
    {
        if (AppSettingsData.Store.IsLoaded)
        {
            var data = AppSettingsData.Store.Instance;
            var answer = await UIManager.ShowRetailMessageBox(data.DebugLog, string.Empty, "Clear", "Disable", AppResource.String.button_ok);
            // True clears the log text, false toggles self-host mode and saves, and any other
            // answer changes nothing.
            if (answer == true)
            {
                data.DebugLog = string.Empty;
            }
            else if (answer == false)
            {
                await data.ToggleSelfhostMode_Save();
            }

            // Returns false only when the settings store is not loaded, in which case no log is
            // shown.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Calls are removed from non-DEBUG builds, including evaluation of their argument.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public static void DebugWrite(this string value)
    {
    }
        
    /// <summary>
    /// DoesNotReturnIf(false) lets nullable analysis treat the condition as true after the call. In
    /// DEBUG builds a false condition shows a box and then throws.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public static void DebugAssert([DoesNotReturnIf(false)] this bool condition)
    {
        if (!condition)
        {
            "DebugAssert".ShowDebugMessageBox();
            throw new InvalidOperationException("DebugAssert");
        }
    }
}
