namespace PsfTooling.PeInfo
{
    /// <summary>
    /// Esta clase/contenedor es para codificar/decodificar el análisis del exe
    /// Los datos se almacenan en nuestro formato en el psm.json
    /// </summary>
    public class BitWin
    {
        /// <summary>
        /// Both kinds start as Unknown, so the parameterless constructor used for JSON loading
        /// leaves them Unknown until set.
        /// </summary>
        public ExeBitType exebittype = ExeBitType.Unknown;

        public ExeWinType exewintype = ExeWinType.Unknown;

        /// <summary>
        /// Neither constructor sets this; it stays false unless assigned.
        /// </summary>
        public bool prefer32bit = false;

        public BitWin() { }
        public BitWin(ExeBitType bit, ExeWinType win)
        {
            exebittype = bit;
            exewintype = win;
        }
    }
}
