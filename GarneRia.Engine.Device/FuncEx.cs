using GarneRia.Common;

namespace GarneRia.Engine.Device;

/// <summary>
/// Расширение для запуска метода, подвергающегося Retry.
/// </summary>
public static class FuncEx
{
    /// <summary>
    /// Запуск Func T с обработкой исключений.
    /// </summary>
    /// <typeparam name="T">Возвращаемый тип.</typeparam>
    /// <param name="func">Функция.</param>
    /// <returns>Результат.</returns>
    public static T? Run<T>(this Func<T> func)
    {
        try
        {
            return func.Invoke();
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message + "\r\n" + ex.StackTrace);
            return default;
        }
    }

    /// <summary>
    /// Запуск Func T с повторными попытками.
    /// </summary>
    /// <typeparam name="T">Возвращаемый тип.</typeparam>
    /// <param name="func">Функция.</param>
    /// <param name="countRetries">Количество попыток.</param>
    /// <returns>Результат.</returns>
    public static T Run<T>(this Func<T> func, int countRetries)
    {
        Exception? lastException = null;
        for (var i = 1; i <= countRetries; i++)
        {
            try
            {
                return func.Invoke();
            }
            catch (Exception e)
            {
                Log.Error($"Try #{i:D3} - Failed.");
                lastException = e;
            }
        }

        throw new Exception("All retries failed!", lastException);
    }
}
