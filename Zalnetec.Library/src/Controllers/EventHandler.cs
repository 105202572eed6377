using Zalnetec.Library.Data.Layers;

namespace Zalnetec.Library.Controllers
{
    /// <summary>
    /// EventHandler für einen Boolean-Rückgabewert-Event
    /// </summary>
    public delegate bool BooleanEventHandler();

    /// <summary>
    /// Generischer EventHandler für einen Datenevent
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="data"></param>
    public delegate void DataEventHandler<T>(object sender, T data);

    /// <summary>
    /// Eine Frage an den Benutzer stellen und <b>false</b> 
    /// zurückgeben falls der Benutzer auf 'Nein', <b>true</b> wenn der Benutzer auf 'Ja' klickt.
    /// </summary>
    /// <param name="question">Die Frage an den Benutzer</param>
    /// <returns><b>false</b> bei 'Nein', <b>true</b> bei 'Ja'</returns>
    public delegate bool UserQuestionEventHandler(string question);
}
