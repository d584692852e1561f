/*
 * Makes an assessment the current selection: it loads the assessment by id, stores it in response
 * cookies and redirects to the hosts list. A missing assessment sends the user back to the
 * assessments list with an error. Any exception sends them to the hosts list with a failure
 * message. ResultMessage and ActionSuccessful come from the base page model and travel as route
 * values.
 */
using Microsoft.AspNetCore.Mvc;
using PelvoZa.Helpers;
using ServiceLayer.Interfaces;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using ServiceLayer;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Localization;
using System.Collections.Generic;
using ServiceLayer.DTOs;
using Microsoft.AspNetCore.Authorization;
using static PelvoZa.Helpers.RedirectHelpers;

namespace PelvoZa.Pages.Assessments
{
	public class SelectModel : MeldeVexPageModel
	{
		private readonly IAssessmentService _assessmentService;
		private readonly ICookieService _cookieService;
		private readonly ILogger<SelectModel> _logger;
		private readonly LoggingHelpers.ObjectType _objectType = LoggingHelpers.ObjectType.Assessment;

		public SelectModel(IAssessmentService assessmentService, ICookieService cookieService, ILogger<SelectModel> logger)
		{
			_assessmentService = assessmentService;
			_cookieService = cookieService;
			_logger = logger;
		}
		/// <summary>
		/// Every outcome ends in a redirect; the page itself never renders.
		/// </summary>
		public async Task<ActionResult> OnGetAsync(int assessmentId)
		{
			try
			{
				_logger.LogDebug(LoggingHelpers.InfoActionOnObject(assessmentId, _objectType, LoggingHelpers.OperationType.Select, LoggingHelpers.OperationStatus.Running));

				var dto = await _assessmentService.GetAsync(assessmentId);
				// A null result means no assessment has this id, so the user goes back to the
				// assessments list instead of the hosts list.
				if (dto == null)
				{
					ActionSuccessful = false;
					ResultMessage = LoggingHelpers.ErrorObjectCouldNotBeFound(assessmentId, _objectType);
					_logger.LogError(ResultMessage);
					return RedirectToPage(AssessmentsRedirects.List, new { ResultMessage, ActionSuccessful });
				}

				// The current selection is closed first, then replaced with this assessment's id
				// and name on the outgoing response.
				await _cookieService.CloseAssessmentAsync(Response.Cookies);
				await _cookieService.SetAssessmentAsync(Response.Cookies, dto.Id, dto.Name);
				
				_logger.LogInformation(LoggingHelpers.InfoActionOnObject(assessmentId, _objectType, LoggingHelpers.OperationType.Select, LoggingHelpers.OperationStatus.Successful));
			}
			catch (System.Exception ex)
			{
				// A failure in the lookup, either cookie call or logging lands here, and the hosts
				// list still receives the id.
				ActionSuccessful = false;
				ResultMessage = LoggingHelpers.InfoActionOnObject(assessmentId, _objectType, LoggingHelpers.OperationType.Select, LoggingHelpers.OperationStatus.Failed);
				_logger.LogError(ex, ResultMessage);
				return RedirectToPage(HostsRedirects.List, new { assessmentId, ResultMessage, ActionSuccessful });
			}
			// Reached on success only, and only the id is passed on.
			return RedirectToPage(HostsRedirects.List, new { assessmentId });
		}
	}
}
