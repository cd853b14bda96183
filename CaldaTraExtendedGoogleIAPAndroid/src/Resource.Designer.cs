namespace CaldaTra.Extended.GoogleIAP.Android {
    /// <summary class='doc-ext'>
    /// <para>
    /// Designer généré. Ne pas modifier les méthodes, les champs ou les propriétés de cette classe.
    /// </para>
    /// </summary>
    public class Resource : _Microsoft.Android.Resource.Designer.Resource	{
        
        public Resource () : 
                base ()
        {
        }
    }
}
