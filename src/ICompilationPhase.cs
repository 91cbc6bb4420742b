namespace Dorlalix.Fore
{
    /// <summary>
    /// Соответствует разным фазам (этапам) компилляции. Вообще говоря, большинство компиляторов проходят обязательные этапы
    /// лексического и синтаксического сканирования, семантического анализа и генерирования кода.
    /// </summary>
    public enum PhaseType
    {
        /// <summary>
        /// Разделение исходного текста на токены
        /// </summary>
        Lexer,
        /// <summary>
        /// Создание дерева разбора
        /// </summary>
        Parser,
        /// <summary>
        /// Семантических анализ. Построение таблицы символов, проверка типов, построение спагетти-стэк, имена методов
        /// </summary>
        Semantic,
        /// <summary>
        /// Генерация кода и запись MSIL в выходной поток
        /// </summary>
        CodeGen,
        /// <summary>
        /// Этап создания codedom 
        /// </summary>
        CodeDom,
    }

    /// <summary>
    /// Интерфейс реализуют все классы, создающие различные стадии компилляции.
    /// </summary>
    public interface ICompilationPhase
    {
        /// <summary>
        /// Тип фазы (этапа) компилляции
        /// </summary>
        PhaseType PhaseType { get;}

        /// <summary>
        /// Метод, запускающий разборы файлов с исходным текстом
        /// </summary>
        /// <param name="compilationInfo">Параметры компилляции и результаты</param>
        void DoPhase(CompilationInfo compilationInfo);
    }
}
