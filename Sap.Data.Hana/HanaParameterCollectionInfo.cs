namespace Sap.Data.Hana
{
	public sealed partial class HanaParameterCollection
	{
		//
		// Summary:
		// Describes a parameter in its native entry; with addValues, its value goes in as well.
		private unsafe void SetParameterInfo(HanaParameter parm, HanaParameterDM* pParmDM, bool addValues)
		{
			pParmDM->Name = HanaUtility.GetUnmanagedString(parm.ParameterName);
			pParmDM->Direction = (int)parm.Direction;
			pParmDM->IsNullable = parm.IsNullable ? 1 : 0;
			pParmDM->Size = parm.Size;
			pParmDM->Precision = parm.Precision;
			pParmDM->Scale = parm.Scale;
			if (addValues)
			{
				HanaValue value;
				SetParameterValue(parm, &value);
				pParmDM->Value = value.Value;
			}
		}
	}
}
