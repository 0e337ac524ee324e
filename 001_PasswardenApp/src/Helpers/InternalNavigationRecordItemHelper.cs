/*
 * Builds a navigation list item from a RecordType. The title comes from the record's first
 * component, alongside its subtitle, dates, icon, any dashboard problem icon, owning vault and a
 * sync status of Good or Bad. The dashboard service is fetched once in the static constructor and
 * shared by every call.
 */
using Passwarden.App.Models;
using RpcClient.Rpc.DataObjects;
using RpcClientExtended.DataObjects;
using Passwarden.App.Helpers.DashBoard;

namespace Passwarden.App.Helpers
{
	public static class InternalNavigationRecordItemHelper
	{
		static DashBoardService dashBoard;

		static InternalNavigationRecordItemHelper()
		{
			dashBoard = DashBoardService.GetDashBoard();
		}

		public static InternalNavigationRecordItem Create(RecordType recordType, Vault vault = null)
		{
			return new InternalNavigationRecordItem
			{
				Title = recordType.RecordComponents[0].Value as string,
				Subtitle = RecordTypeHelper.GetSubtitleIfExist(recordType),
				CreatedDate = recordType.CreatedDateTime,
				UpdatedDate = recordType.UpdatedDateTime,
				RecordType = recordType,
				IconSource = IconsHelper.GetDrawingImage(recordType.IconKey),
				ProblemIconSource = dashBoard.GetIconForProblem(recordType.RecordUUID),
				Vault = vault,
				SyncStatus = recordType.IsSynced ? SyncStatus.Good : SyncStatus.Bad
			};
		}
	}
}
