using System;
using System.Data.SqlServerCe;
using Protocol.Data;
using Protocol.Data.SqlCE;
using MelbeBex.Common.External.VehicleSelection.MMOD;

namespace MelbeBex.Common.External.VehicleSelection
{
  public partial class VehicleSelectionProvider : IDisposable  
  {   
    public enum XTableNames { Unknown, Table186, CdpPro, X_CDPScan, X_Trucks, X_Cars }  
  }
}
