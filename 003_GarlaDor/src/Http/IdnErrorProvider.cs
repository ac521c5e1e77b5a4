using System;
using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Configuration;
using GarlaDor.DynamicConfig;

namespace GarlaDor.Http
{
	/// <summary>
	/// Error identifiers and error texts of the idn char collision detection.
	/// </summary>
	public class IdnErrorProvider : IIdentifierMap
	{
		public IdnErrorProvider()
		{
		}

		public static ErrorList GetError(string sClass, string sMethod)
		{
			return new IdnErrorProvider().CreateError(sClass, sMethod);
		}

		public ErrorList CreateError(string sClass, string sMethod)
		{
			return new ErrorList(this, sClass, sMethod);
		}

		public int ToIdentifier(string sMethod)
		{
			int nMethodID = 0;
			StringTable objList = new StringTable();

			objList.Add("CIdnCCDSessionCtrl.Init","1");
			objList.Add("CIdnCharCollisionDetectionProtocol.IdnCharCollisionDetected","2");
			objList.Add("CIdnCharCollisionDetectionProtocol.ProcessIdnCCDConfirmation","3");
			objList.Add("CIdnTrusts.Backup","4");
			objList.Add("CIdnCCDSessionCtrl.UpdateCharCollisions","5");
			objList.Add("CIdnCharCollisions.UpdateCharCollisions","6");
			objList.Add("CIdnCharCollisions.WriteIdnCCD2File","7");
			objList.Add("CIdnCCDSessionCtrl.DeleteCharCollisions","8");
			objList.Add("CIdnCharCollisions.DeleteCharCollisions","9");
			objList.Add("CIdnCCDTrustCtrl.DeleteIdnCCDTrusts","10");
			objList.Add("CIdnTrusts.DeleteIdnCCDTrusts","11");

			string sTmpID=objList.Get(sMethod);
			if ((sTmpID!=null)&&(sTmpID.Length>0))
			{
				nMethodID = Int32.Parse(sTmpID);
			}

			return nMethodID;


		}

		public string ToName(int nErrorID)
		{
			string sErrorInfo = ErrorStrings.undef_errorinfo;

			if ((nErrorID > 0) && (nErrorID <=100))
			{
				switch (nErrorID)
				{
					case 1: sErrorInfo = "Error on inizialization of a zx588 object!";
						break;

					case 2: sErrorInfo = "Error on searching an idn cahr collision!";
						break;

					case 3: sErrorInfo = "Error on processing an idn char collision confirmation! ";
						break;

					case 4: sErrorInfo = "Error on backuping an idn char collision detection trust list!";
						break;

					case 5: sErrorInfo = "Error on updateing the char collision detection protocol!";
						break;

					case 6: sErrorInfo = "Error on updateing the char collision detection protocol!";
						break;

					case 7: sErrorInfo = "Error on writing the idn char collision detection config!";
						break;
	
					case 8: sErrorInfo = "Error on deleting a idn char collision list!";
						break;

					case 9: sErrorInfo = "Error on deleting a idn char collision list!";
						break;

					case 10: sErrorInfo = "Error on deleting trust relations!";
						break;

					case 11: sErrorInfo = "Error on deleting trust relations!";
						break;

				}
			}
			return sErrorInfo;
		}
	}
}
