/*
 * Offers maintenance operations over shared service state: a text dump of aggregated metrics, a
 * per-worker status list, forced expiry of every profile's stored tokens, and stopping all
 * workers. These work through the profile and lease repositories and the worker pool passed to the
 * internal constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using PelmeMex.Interfaces;
using ContentService.Interfaces;
using Portable.Core.Models;
using System.IO;
using ContentService.AppMetrics;
using DalraRex;
using ContentService.Portable.Entities;
using ContentService.Service.Logger;

namespace ContentService.Controllers
{
	public class MaintanceController : IController
	{
		readonly IWorkersPool _workersPool;
		readonly IProfilesRepository _profiles;
		readonly ILeasesRepository _leases;

		internal MaintanceController(IProfilesRepository profiles, ILeasesRepository leases, IWorkersPool workersPool)
		{
			_profiles = profiles;
			_workersPool = workersPool;
			_leases = leases;
		}

		public async Task<string> GetMetricsDump()
		{
			var sb = new StringBuilder();
			MetricsAggregator.WriteTo(new StringWriter(sb));
			return sb.ToString();
		}

		public async Task<List<WorkerStateInfo>> GetWorkersInfo()
		{
			var result = new List<WorkerStateInfo>();

			var ws = await _workersPool.GetWorkers();

			foreach (var w in ws)
			{
				// Profiles are looked up one worker at a time. When none matches the account id,
				// the id itself is shown as the user name.
				ProfileItem p = await _profiles.Find(w.Info.AccountId); 
				string userName = (p == null) ? w.Info.AccountId : p.UserName;

				var wsi = new WorkerStateInfo() { 
					UserName = userName, 
					State = await w.GetState(), 
					Title = w.Info.Title,
					EntityKind = w.Info.Kind, 
					ProgressInfo = await w.GetProgress()
				};

				result.Add(wsi);
			}
			return result;
		}

		public async Task InvalidateTokens()
		{
			var ps = await _profiles.GetAll(); 
			// For each profile, refresh-token expiry moves to one day before the current local
			// time and both token strings are emptied. The profile is then stored on its own
			// before the next one.
			foreach (var profile in ps)
			{
				// Invalidate
				profile.ObbetroToken.RefreshTokenExpirationDate = DateTime.Now.AddDays(-1);
				profile.ObbetroToken.RefreshToken = string.Empty;
				profile.ObbetroToken.Value = string.Empty;
				await _profiles.Store(profile);
				ServiceLog.Debug("Invalidate token for {0} profile", profile.UserName);
			}
		}

		public async Task StopAllWorkers()
		{
			// Workers are stopped before leases are denied, and each call is awaited in turn.
			await _workersPool.StopAll();
			await _leases.DenyAll();
		}
	}
}
