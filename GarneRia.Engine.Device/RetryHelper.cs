using GarneRia.Common;

namespace GarneRia.Engine.Device;

/// <summary>
/// Политика Retry.
/// </summary>
public static class RetryHelper
{
    /// <summary>
    /// Retry политика для методов, не возвращающих параметры.
    /// </summary>
    /// <param name="action">Метод.</param>
    /// <param name="logName">Имя лога.</param>
    public static void Do(Action action, string logName)
    {
        try
        {
            action.Invoke();
            return;
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed do ADB command.", logName);
        }

        Thread.Sleep(TimeSpan.FromSeconds(10));
        action.Invoke();
    }

    /// <summary>
    /// Retry политика для методов, возвращающих параметры.
    /// </summary>
    /// <typeparam name="T">Тип результата.</typeparam>
    /// <param name="action">Метод.</param>
    /// <param name="logName">Имя лога.</param>
    /// <returns>Результат.</returns>
    public static T Do<T>(Func<T> action, string logName)
    {
        try
        {
            return action.Invoke();
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed do ADB command.", logName);
        }

        Thread.Sleep(TimeSpan.FromSeconds(10));
        return action.Invoke();
    }
}
