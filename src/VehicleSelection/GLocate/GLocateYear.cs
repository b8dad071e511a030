/*
 * Holds one vehicle year entry whose identifier is the year number and whose display text and
 * ToString are the year text, with a numeric year below 1970 shifted up by 1970.
 */
using MelbeBex.Common.External.VehicleSelection.Interfaces;

namespace MelbeBex.Common.External.VehicleSelection.GLocate
{
  public class GLocateYear : IVehicleYear
  {
    public string ModellNr { get; private set; }
    public string AarNr { get; private set; } 
    public string Aar { get; private set; }
    public int AarNr_descr_ID { get; private set; }

    public string ID { get { return AarNr; } }
    public string Text { get; private set; }

    public GLocateYear(string _ModellNr, string _AarNr, string _Aar, int _AarNr_descr_ID)
    {
      ModellNr = _ModellNr;
      AarNr = _AarNr;
      Aar = _Aar;
      int tmp = 0;
      // For example, "5" becomes "1975" and "1998" stays as is; non-numeric text is kept
      // unchanged.
      if (int.TryParse(Aar, out tmp))
      {
        if (tmp < 1970)
          Aar = (1970 + tmp).ToString();
      }
      AarNr_descr_ID = _AarNr_descr_ID;

      // This is set after the shift so that Text and ToString agree.
      Text = Aar;
    }

    public override string ToString()
    {
      return Aar;
    }
  }
}
