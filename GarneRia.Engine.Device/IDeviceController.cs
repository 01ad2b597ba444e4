namespace GarneRia.Engine.Device;

/// <summary>
/// Клавиши (заимствованы с сайта 4pda :) ).
/// <example>
/// <code>adb shell input keyevent 26</code>
/// </example>
/// </summary>
public enum KeyCode
{
    /// <summary>
    /// POWER
    /// </summary>
    Sleep = 26,

    /// <summary>
    /// HOME
    /// </summary>
    Home = 3,

    /// <summary>
    /// BACK
    /// </summary>
    Back = 4,

    /// <summary>
    /// ENTER
    /// </summary>
    Enter = 66,

    /// <summary>
    /// DEL (backspace)
    /// </summary>
    Del = 67,

    /// <summary>
    /// Call
    /// </summary>
    Call = 5,

    /// <summary>
    /// End Call / Power
    /// </summary>
    Endcall = 6,

    /// <summary>
    /// Включить/выключить камеру
    /// </summary>
    Camera = 27,

    /// <summary>
    /// CAMERA
    /// </summary>
    Focus = 80,

    /// <summary>
    /// VOL+
    /// </summary>
    VolUp = 24,

    /// <summary>
    /// VOL-
    /// </summary>
    VolDown = 25,

    /// <summary>
    /// MUTE
    /// </summary>
    VolMute = 164,

    /// <summary>
    /// SEARCH
    /// </summary>
    Search = 84,

    /// <summary>
    /// MENU
    /// </summary>
    Menu = 82,

    /// <summary>
    /// Подсветка клавиатуры вкл/выкл.
    /// </summary>
    KbLight = 131,

    /// <summary>
    /// SpeakerPhone
    /// </summary>
    SpeakerPhone = 207,

    /// <summary>
    /// Пробел.
    /// </summary>
    Space = 62,

    /// <summary>
    /// Буква "a"
    /// </summary>
    a = 29,

    /// <summary>
    /// Буква "b"
    /// </summary>
    b = 30,

    /// <summary>
    /// Буква "c"
    /// </summary>
    c = 31,

    /// <summary>
    /// Буква "d"
    /// </summary>
    d = 32,

    /// <summary>
    /// Буква "e"
    /// </summary>
    e = 33,

    /// <summary>
    /// Буква "f"
    /// </summary>
    f = 34,

    /// <summary>
    /// Буква "g"
    /// </summary>
    g = 35,

    /// <summary>
    /// Буква "h"
    /// </summary>
    h = 36,

    /// <summary>
    /// Буква "j"
    /// </summary>
    j = 38,

    /// <summary>
    /// Буква "k"
    /// </summary>
    k = 39,

    /// <summary>
    /// Буква "l"
    /// </summary>
    l = 40,

    /// <summary>
    /// Буква "m"
    /// </summary>
    m = 41,

    /// <summary>
    /// Буква "n"
    /// </summary>
    n = 42,

    /// <summary>
    /// Буква "o"
    /// </summary>
    o = 43,

    /// <summary>
    /// Буква "p"
    /// </summary>
    p = 44,

    /// <summary>
    /// Буква "q"
    /// </summary>
    q = 45,

    /// <summary>
    /// Буква "r"
    /// </summary>
    r = 46,

    /// <summary>
    /// Буква "s"
    /// </summary>
    s = 47,

    /// <summary>
    /// Буква "t"
    /// </summary>
    t = 48,

    /// <summary>
    /// Буква "u"
    /// </summary>
    u = 49,

    /// <summary>
    /// Буква "v"
    /// </summary>
    v = 50,

    /// <summary>
    /// Буква "w"
    /// </summary>
    w = 51,

    /// <summary>
    /// Буква "x"
    /// </summary>
    x = 52,

    /// <summary>
    /// Буква "y"
    /// </summary>
    y = 53,

    /// <summary>
    /// Буква "z"
    /// </summary>
    z = 54,

    /// <summary>
    /// Цифра 0
    /// </summary>
    Key0 = 7,

    /// <summary>
    /// Цифра 1
    /// </summary>
    Key1 = 8,

    /// <summary>
    /// Цифра 2
    /// </summary>
    Key2 = 9,

    /// <summary>
    /// Цифра 3
    /// </summary>
    Key3 = 10,

    /// <summary>
    /// Цифра 4
    /// </summary>
    Key4 = 11,

    /// <summary>
    /// Цифра 5
    /// </summary>
    Key5 = 12,

    /// <summary>
    /// Цифра 6
    /// </summary>
    Key6 = 13,

    /// <summary>
    /// Цифра 7
    /// </summary>
    Key7 = 14,

    /// <summary>
    /// Цифра 8
    /// </summary>
    Key8 = 15,

    /// <summary>
    /// Цифра 9
    /// </summary>
    Key9 = 16,

    /// <summary>
    /// Стрелка вверх
    /// </summary>
    ArrowUp = 19,

    /// <summary>
    /// Стрелка вниз
    /// </summary>
    ArrowDown = 20,

    /// <summary>
    /// Стрелка влево
    /// </summary>
    ArrowLeft = 21,

    /// <summary>
    /// Стрелка вправо
    /// </summary>
    ArrowRight = 22
}

/// <summary>
/// Интерфейс взаимодействия с устройством. Методы из этого интерфейса подвергаются Retry политике из <see cref="RetryHelper"/> <br/> .
/// Методы <see cref="GetRawScreenshot"/> и <see cref="DoScreenShot"/> не работают по политике Retry, так что получение скриншотов - максимально быстрое.
/// </summary>
public interface IDeviceController
{
    /// <summary>
    /// Информация об устройстве, с которым осуществляется работа.
    /// </summary>
    public IDeviceInfo? DeviceInfo { get; }

    /// <summary>
    /// Папка, в которую осуществляется сохранение скринов.
    /// </summary>
    public string LocalScreenPath { get; }

    /// <summary>
    /// The date and time that the last screenshot was captured from the device.
    /// </summary>
    public TimeSpan LastCaptureTime { get; }

    /// <summary>
    /// Получение скриншота с устройства.
    /// </summary>
    /// <returns>Полный путь до файла скриншота.</returns>
    string? DoScreenShot(string fileName);

    /// <summary>
    /// Получение скриншота в виде массива байтов.
    /// Возвращает массив размером до 5 мегабайт, в зависимости от сети.
    /// </summary>
    /// <returns>Скриншот в формату PNG в виде массива байтов.</returns>
    byte[] GetRawScreenshot();

    /// <summary>
    /// Запуск приложения.
    /// </summary>
    /// <param name="processName">Имя пакета приложения.</param>
    /// <returns>True, если не возникло ошибок.</returns>
    bool StartAppProcess(string processName);

    /// <summary>
    /// Завершение выполнения приложения.
    /// </summary>
    /// <param name="processName">Имя пакета приложения.</param>
    /// <returns>True, если команда отправлена успешно.</returns>
    bool KillAppProcess(string processName);

    /// <summary>
    /// Проверка выполнения процесса.
    /// </summary>
    /// <param name="processName">Имя пакета приложения, которое выполняется.</param>
    /// <returns>True, если процесс в активном состоянии.</returns>
    bool IsProcessActive(string processName);

    /// <summary>
    /// Поиск имени процесса по префиксу.
    /// </summary>
    /// <param name="processNamePrefix">Префикс имени процесса.</param>
    /// <returns>Имя процесса или null если такого процесса нет.</returns>
    string? FindProcessNameByPrefix(string processNamePrefix);

    /// <summary>
    /// Ввод текста. Воспринимает английские буквы, цифры и другие символы латиницы.
    /// </summary>
    /// <param name="text">Вводимый тест.</param>
    /// <returns>True, если не возникло ошибок.</returns>
    bool InputText(string text);

    /// <summary>
    /// Нажатие клавиш. Перечень заимствован <seealso cref="https://4pda.to/forum/index.php?showtopic=463958&st=160"/>.
    /// </summary>
    /// <param name="keyCode">Код нажимаемой клавиши.</param>
    /// <returns>True, если не возникло ошибок.</returns>
    bool SendKeyevent(KeyCode keyCode);

    /// <summary>
    /// Нажатие на кнопку BACK устройства, для возвращения назад.
    /// </summary>
    /// <returns></returns>
    bool SendKeyevent();

    /// <summary>
    /// Нажатие по экрану.
    /// </summary>
    /// <param name="x">Координата нажатия по оси x. </param>
    /// <param name="y">Координата нажатия по оси x.</param>
    /// <param name="count">Количество нажатий.</param>
    /// <returns>True, если не возникло ошибок.</returns>
    bool Touch(int x, int y, int count = 1);

    /// <summary>
    /// Долгое нажатие по экрану.
    /// </summary>
    /// <param name="x">Координата нажатия по оси x. </param>
    /// <param name="y">Координата нажатия по оси x.</param>
    /// <returns>True, если не возникло ошибок.</returns>
    bool LongTouch(int x, int y);

    /// <summary>
    /// Проведение пальцем по экрану.
    /// </summary>
    /// <param name="x1">Координата старта смахивания по оси x.</param>
    /// <param name="y1">Координата старта смахивания по оси y.</param>
    /// <param name="x2">Координата окончания смахивания по оси x.</param>
    /// <param name="y2">Координата окончания смахивания по оси y.</param>
    /// <returns>True, если не возникло ошибок.</returns>
    bool Swipe(int x1, int y1, int x2, int y2);

    /// <summary>
    /// Проведение пальцем по экрану.
    /// </summary>
    /// <param name="x1">Координата старта смахивания по оси x.</param>
    /// <param name="y1">Координата старта смахивания по оси y.</param>
    /// <param name="x2">Координата окончания смахивания по оси x.</param>
    /// <param name="y2">Координата окончания смахивания по оси y.</param>
    /// <param name="swipeDuration">Длительность свайпа.</param>
    /// <returns>True, если не возникло ошибок.</returns>
    bool Swipe(int x1, int y1, int x2, int y2, int swipeDuration);

    /// <summary>
    /// Получение настроек прокси-сервера устройства.
    /// </summary>
    /// <returns>Полный адрес прокси-сервера.</returns>
    string GetProxyServerSettings();

    /// <summary>
    /// Установка настроек прокси-сервера устройства.
    /// </summary>
    /// <returns>True, если не возникло ошибок.</returns>
    bool SetProxyServerSettings();

    /// <summary>
    /// Подключение к устройству.
    /// </summary>
    void ConnectToDevice();
}
