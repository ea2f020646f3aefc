/*
 * Shows the change history of one blast hole and fetches its hole and deck measurement history
 * from the Cosmos service. The grid handlers colour changed parameter cells and design-mode rows,
 * and format measurement values in the user's units. Each update button checks the hole's Cosmos
 * id and the selected site, then logs in. It then calls a DoGet method, which shows a wait form,
 * starts a background worker and waits for that form to close. The worker's task continuation
 * stores the fetched history in _HoleHistory or _DeckHistory, or reports the error through
 * HandleException, and then closes the wait form. The click handler then merges the stored
 * measurements into _Hole inside an undo transaction and marks the project dirty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Galmevo.SPCommon.Classes;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.HoleTracking;
using Galmevo.SPCosmos.Api;
using Galmevo.SPCosmos.Client;
using Galmevo.SPCosmos.Services;
using Galmevo.Utils;
using Galmevo.WinForms;
using Adapa.WinForms;
using Adapa.Utils.IO;
using Cosmos.Authentication;
using Cosmos.Holes.Contracts;
using DevExpress.XtraEditors;
using Cosmos.Products.Contracts;
using Cosmos.XApi;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraVerticalGrid.Events;


namespace Galmevo.SPCommon.Forms
{
  public partial class frmHoleHistoryDlg : DevExpress.XtraEditors.XtraForm,IFormTranslationCheck
  {
    /// <summary>
    /// Decides whether the grid cell for fieldName in record i shows a changed value, using that
    /// record's ChangeMask. The checks run in order of precedence: UserAssigned marks every field,
    /// a field whose name contains "Intercept" counts when the Name flag is set, and Caption always
    /// counts. Only after those does each field name map to its own flag. For example, "Diameter"
    /// with a mask holding only Angle returns false. Field names not listed return false.
    /// </summary>
    private bool ParamChanged(string fieldName, int i)
    {
      // A user-assigned record highlights every row, whatever its other flags.
      if (_Params[i].ChangeMask.HasFlag(HoleParamChangeMask.UserAssigned))
        return true;

      if (fieldName.Contains("Intercept") && _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.Name))
        return true;
      
      if (fieldName == "Caption")
        return true;

      // Each case tests the one mask flag that matches the grid row's FieldName; several names
      // differ from their flags, such as DipLength to DippedLength and AmtWater to Amount.
      if (_Params.Count > 0)
      {
        switch (fieldName)
        {
          case "HoleLength":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.HoleLength);
          case "DrillLength":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.DrillLength);
          case "DipLength":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.DippedLength);
          case "FirstLength":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.FirstLength);
          case "DesignLength":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.DesignLength);
          case "AdjustedDesignLength":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.AdjustedDesignLength);
          case "Diameter":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.Diameter);
          case "Angle":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.Angle);
          case "Bearing":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.Bearing);
          case "Collar":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.Collar);
          case "Toe":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.Toe);
          case "AmtWater":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.Amount);
          case "HoleType":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.HoleType);
          case "MatType":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.MaterialType);
          case "SpecificEnergy":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.SpecificEnergy);
          case "Temperature":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.Temperature);
          case "WetSides":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.WetSides);
          case "WetState":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.WetState);
          case "Comment":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.Comments);
          case "ActualCollar":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.ActualCollar);
          case "NotDrilled":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.IsNotDrilled);
          case "Abandoned":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.IsAbandoned);
          case "IsPotentialMisfire":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.IsPotentialMisfire);
          case "SubDrill":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.SubDrill);
          case "GradeRL":
            return _Params[i].ChangeMask.HasFlag(HoleParamChangeMask.GradeRL);
        }
      }

      return false;
    }


    /// <summary>
    /// Colours a cell white on red in three cases. The first is a field flagged as changed in the
    /// last record. The others apply to record 1 only: its loading or initiation value differs from
    /// record 0 in the same position.
    /// </summary>
    private void vGridValues_RecordCellStyle_1(object sender, GetCustomRowCellStyleEventArgs e)
    {
      //Highlight params based on current values
      if (ParamChanged(e.Row.Properties.FieldName, _Params.Count - 1) && e.RecordIndex == _Params.Count - 1)
      {
        e.Appearance.ForeColor = Color.White;
        e.Appearance.BackColor = Color.Red;
      }

      //highlight non-matching init params on loading data based on current version or another loading data version
      if (((e.Row.Index >= FIRST_DECK_ROW - 2) && (e.Row.Index < FIRST_INIT_ROW)) && (e.RecordIndex == 1) &&
          _Params[0].LoadingData[e.Row.Index - FIRST_DECK_ROW + 2] != _Params[1].LoadingData[e.Row.Index - FIRST_DECK_ROW + 2])
      {
        e.Appearance.ForeColor = Color.White;
        e.Appearance.BackColor = Color.Red;
      }

      //highlight non-matching init params based on current version or another version
      if ((e.Row.Index >= FIRST_INIT_ROW) && (e.RecordIndex == 1) &&
          _Params[0].InitiationData[e.Row.Index - FIRST_INIT_ROW] != _Params[1].InitiationData[e.Row.Index - FIRST_INIT_ROW])
      {
        e.Appearance.ForeColor = Color.White;
        e.Appearance.BackColor = Color.Red;
      }
    }

    /// <summary>
    /// Shades each history row by the design mode of its snapshot: Wheat for Loading and Azure for
    /// any other mode.
    /// </summary>
    private void gridView1_RowStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowStyleEventArgs e)
    {
      // Negative row handles do not map to a data source row, so they keep the default appearance.
      if (e.RowHandle > -1)
      {
        // The grid lists snapshots in reverse order. With 5 snapshots, data source row 0 reads
        // Snapshots[4] and row 4 reads Snapshots[0].
        HoleParamsSnapshot snapshot = _Hole.LoadingTracking.Snapshots[_Hole.LoadingTracking.Snapshots.Count - gridView1.GetDataSourceRowIndex(e.RowHandle) - 1];
        
        if (snapshot.DesignMode == DesignModeType.Loading)
          e.Appearance.BackColor = Color.Wheat;
        else
          e.Appearance.BackColor = Color.Azure;
      }
    }

    #region Exporting and updating Cosmos Hole History

    /// <summary>
    /// Logs a Cosmos history failure and then shows it to the user. The log gets a summary line,
    /// with a tab-indented Site ID and Hole line for each id supplied, followed by the full
    /// exception text. The dialog is shown only when parent is a Form, because DisplayException
    /// does nothing with a null form.
    /// </summary>
    private static void HandleException(Exception exception, bool isServerError, IWin32Window parent = null, Guid? siteID = null, Guid? holeGuid = null)
    {
      Dictionary<string, string> custom = new Dictionary<string, string>();

      StringBuilder sb = new StringBuilder((isServerError ? "The Cosmos history service encountered a server error." : "An error occurred in the Cosmos history service."));
      if (siteID != null)
      {
        sb.Append(string.Format("{0}\tSite ID: {1}", Environment.NewLine, siteID));
        custom["SiteID"] = siteID.Value.ToString();
      }
      if (holeGuid != null)
      {
        sb.Append(string.Format("{0}\tHole: {1}", Environment.NewLine, holeGuid));
        custom["HoleGuid"] = holeGuid.ToString();
      }

      AppUtils.LogError(sb.ToString());
      AppUtils.LogError(exception.ToString());

      DisplayException(parent as Form, exception, isServerError);
    }

    /// <summary>
    /// Shows the error dialog on the form's UI thread. When called from a task continuation or
    /// another thread, it re-posts itself through BeginInvoke and returns; the posted call then
    /// takes the else branch. It does nothing if the form or the exception is null.
    /// </summary>
    private static void DisplayException(Form parentForm, Exception exception, bool isServerError)
    {
      if (parentForm != null && exception != null)
      {
        if (parentForm.InvokeRequired)
        {
          parentForm.BeginInvoke(new Action<Form, Exception, bool>(DisplayException), parentForm, exception, isServerError);
        }
        else
        {
          // Unwrap AggregateException
          while (exception is AggregateException && exception.InnerException != null)
          {
            exception = exception.InnerException;
          }

          String msg = null;
          // An unreachable service takes precedence over the server-error flag. For server errors,
          // a cancelled task gets the timeout message, and any other exception's message goes into
          // the server-error text.
          if (exception is CosmosUnreachableException)
          {
            msg = Galmevo.SPCommon.Properties.StrResources.stCosmosUnreachable;
          }
          else if (isServerError)
          {
            if (exception is TaskCanceledException)
            {
              msg = String.Format(Galmevo.SPCommon.Properties.StrResources.stTheBlastIQServerDidNotRespondToYourRequestInATimelyFashion, GetEnvironmentNameForMessageOrTitle());
            }
            else
            {
              msg = String.Format(Galmevo.SPCommon.Properties.StrResources.stExportFailedDueToServerErrorWithMessageCheckTheLogForMoreInformation, GetEnvironmentNameForMessageOrTitle(), exception.Message);
            }
          }
          else
          {
            msg = String.Format(Galmevo.SPCommon.Properties.StrResources.stExportFailedWithMessageCheckTheLogForMoreInformation, exception.Message);
          }

          XtraMessageBox.Show(parentForm, msg, Galmevo.SPCommon.Properties.StrResources.stError, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }
      }
    }

    //Returns e.g. " (Staging)" if it's a non-production environment
    static string GetEnvironmentNameForMessageOrTitle()
    {
      // Gives the suffix that the server-error messages fill in: the configured environment name
      // in brackets for non-production, and an empty string for production, so production messages
      // carry no suffix.
      if (CosmosConfiguration.Environment != CosmosEnvironment.Production)
        return string.Concat(" (", CosmosConfiguration.Name(), ")");
      else
        return string.Empty;
    }

    #endregion

    private void UpdateEnableState()
    {

    }

    /// <summary>
    /// Keeps the design loading panel at half the width of TSLoading. For example, an 800-pixel
    /// TSLoading gives a 400-pixel panel.
    /// </summary>
    private void xtraTabPage1_Resize(object sender, EventArgs e)
    {
      this.panelDesignLoading.Width = this.TSLoading.Width / 2;
    }

    #region Cosmos Hole History

    /// <summary>
    /// Fetches the hole's measurement history from Cosmos and merges it into the hole. It returns
    /// before any request when the hole has no Cosmos id or no site is selected, because both ids
    /// are part of the request.
    /// </summary>
    private async void btnUpdateCosmosHistory_Click(object sender, EventArgs e)
    {
      if (_Hole.CosmosGuid == null)
      {
        XtraMessageBox.Show(Properties.StrResources.stCosmosHistoryUpdateNoId);
        return;
      }

      if (_SelectedSiteID == Guid.Empty)
      {
        XtraMessageBox.Show(Properties.StrResources.stCosmosHistoryUpdateNoSiteId);
        return;
      }

      // The button stays disabled while the request runs, so the same update cannot start twice.
      // The finally block re-enables it even when the request fails.
      this.btnUpdateCosmosHistory.Enabled = false;
      try
      {
        bool isLoggedIn = await Login();
        if (isLoggedIn)
        {
          // DoGetHistory waits for the wait form to close, and the worker's continuation closes it
          // only after setting or leaving _HoleHistory. The check below therefore reads the result
          // of this request.
          this.DoGetHistory();
          // A null history or a null or empty measurement list makes this condition false, so a
          // failed or empty fetch leaves the hole, the undo history and the dirty flag unchanged.
          if (_HoleHistory?.Measurements?.Count > 0)
          {
            _Blast.UndoManager.BeginTransaction(Galmevo.SPCommon.Properties.StrResources.stCosmosUpdateHoleMeasurementHistory);
            // The hole is registered with the transaction before MergeMeasurements changes it, so
            // undoing the transaction covers the merge.
            _Blast.UndoManager.MarkForEditUndo(_Hole);

            _Hole.CosmosMeasurements.MergeMeasurements(_HoleHistory.Measurements);

            _Blast.UndoManager.CommitTransaction();

            // The owner is marked dirty and a project-changed notification is posted, so the
            // merged measurements are treated as an unsaved change.
            _Hole.Owner.IsDirty = true;
            NotificationMgr.PostNotification(new NotificationProjectChanged(true));

            this.gridCosmosHoleHistory.RefreshDataSource();
          }
        }
      }
      finally
      {
        this.btnUpdateCosmosHistory.Enabled = true;
      }
    }

    /// <summary>
    /// Runs the hole history request behind a wait form. If the worker is still busy from an
    /// earlier run, it returns without showing the form or starting a request.
    /// </summary>
    private void DoGetHistory()
    {
      if (!this.backgroundWorkerHistory.IsBusy)
      {
        this.splashScreenManager.ShowWaitForm();
        this.splashScreenManager.SetWaitFormDescription(Galmevo.SPCommon.Properties.StrResources.stCosmosRetrievingHoleHistory);
        this.splashScreenManager.Invalidate();

        this.backgroundWorkerHistory.RunWorkerAsync();

        // Blocks until the wait form closes. The worker's continuation closes it after storing the
        // result or reporting the error, so the caller resumes with _HoleHistory already decided.
        this.splashScreenManager.WaitForSplashFormClose();
      }
    }

    /// <summary>
    /// Requests the hole's measurements with the current login's access token. DoWork only starts
    /// the async call; the continuation finishes the work on a thread-pool thread. _HoleHistory is
    /// cleared first, so a failed request leaves it null rather than holding an earlier result.
    /// </summary>
    private void backgroundWorkerHistory_DoWork(object sender, DoWorkEventArgs e)
    {
      bool isServerError = true;

      _HoleHistory = null;

      HoleMeasurementApi holeApi = new HoleMeasurementApi(CosmosConfiguration.ExternalApiUri().AbsoluteUri);
      holeApi.Configuration.AccessToken = CosmosAuthenticator.Instance.ActiveLogin.AccessToken;
      var continuation = holeApi.GetHoleMeasurementsForHoleAsync(_SelectedSiteID, _Hole.CosmosGuid ?? Guid.Empty).ContinueWith(t =>
      {
        // A faulted task has a non-null Exception; a cancelled task has none, so cancellation is
        // turned into a TaskCanceledException and reported as a timeout.
        Exception error = t.Exception;
        if (error == null && t.IsCanceled)
          error = new TaskCanceledException();

        if (error == null)
        {
          _HoleHistory = t.Result;
        }
        else if (!(error is AggregateException) || !(error.InnerException is ApiException))
        {
          IWin32Window parent = this;
          HandleException(error, isServerError, parent, _SelectedSiteID, this._Hole.Guid);
        }

        // Closing the wait form here, after both branches, is what releases WaitForSplashFormClose
        // in DoGetHistory.
        this.splashScreenManager.CloseWaitForm();
      });
    }

    /// <summary>
    /// Writes the hole's stored Cosmos measurements to a CSV file the user chooses. There is one
    /// header row of localised column names, then one row per measurement in list order. An empty
    /// list writes only the header, and cancelling the dialog writes nothing.
    /// </summary>
    private void btnExportHoleHistory_Click(object sender, EventArgs e)
    {
      if (_Hole?.CosmosMeasurements?.HoleMeasurements == null)
      {
        XtraMessageBox.Show(Galmevo.SPCommon.Properties.StrResources.stNothingToExport);
        return;
      }

      using(SaveFileDialog fileDialog = new SaveFileDialog())
      {
        fileDialog.Filter = Utilities.BuildFilter(Galmevo.SPCommon.Properties.StrResources.stCsvFiles, "*.csv");
        fileDialog.DefaultExt = "csv";
        if(fileDialog.ShowDialog(this) == DialogResult.OK)
        {
          using(var csvWriter = new CSVWriter(fileDialog.FileName, false))
          {
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stHoleId);
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stProperty);
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stValue);
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stTimeOccurred);
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stDeviceName);
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stEquipmentName);
            csvWriter.NewLine();

            foreach(SPCosmosHoleMeasurement measurement in _Hole.CosmosMeasurements.HoleMeasurements)
            {
              csvWriter.WriteItem(measurement.HoleName);
              csvWriter.WriteItem(measurement.Property);
              csvWriter.WriteItem(measurement.Value);
              csvWriter.WriteItem(measurement.TimeOccurred);
              csvWriter.WriteItem(measurement.DeviceName);
              csvWriter.WriteItem(measurement.EquipmentName);
              csvWriter.NewLine();
            }
          }
        }
      }
    }

    /// <summary>
    /// Formats the hole history grid. Time values are shown as local time in the short "g" pattern.
    /// Numeric values are shown in display units, and values that do not parse keep the grid's
    /// default text.
    /// </summary>
    private void gridView2_CustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
    {
      if (e.Column == this.gridCosmosTimeOccurred && e.Value is DateTime)
      {
        DateTime utc = (DateTime)e.Value;
        e.DisplayText = utc.ToLocalTime().ToString("g");
      }
      else if (e.Column == this.gridCosmosValue)
      {
        // The grid row is matched to a measurement by ListSourceRowIndex, so the grid's data
        // source order must be the order of HoleMeasurements.
        var measurement = _Hole?.CosmosMeasurements?.HoleMeasurements[e.ListSourceRowIndex];
        if (measurement == null)
        {
          return;
        }

        double val;
        if (Double.TryParse(measurement.Value, out val))
        {
          if (measurement.Property == SPCosmosHoleMeasurement.PropertyEnum.Length || measurement.Property == SPCosmosHoleMeasurement.PropertyEnum.DepthToWater)
          {
            e.DisplayText = UnitsMgr.DisplayStrWithUnits(val, UnitType.Length, "F1");
          }
          else if (measurement.Property == SPCosmosHoleMeasurement.PropertyEnum.Diameter)
          {
            // Diameter values are multiplied by 1000 before unit formatting. For example, "0.115"
            // becomes 115 and shows with no decimals in metric and two decimals otherwise.
            e.DisplayText = UnitsMgr.DisplayStrWithUnits(val * 1000, UnitType.Diameter, UnitsMgr.IsMetric ? "F0" : "F2");
          }
        }
      }
    }

    #endregion

    #region Cosmos Deck History

    /// <summary>
    /// Same flow as the hole history update, but for deck measurements. It merges _DeckHistory
    /// through MergeDeckMeasurements and refreshes the deck grid.
    /// </summary>
    private async void btnUpdateDeckHistory_Click(object sender, EventArgs e)
    {
      if (_Hole.CosmosGuid == null)
      {
        XtraMessageBox.Show(Properties.StrResources.stCosmosHistoryUpdateNoId);
        return;
      }

      if (_SelectedSiteID == Guid.Empty)
      {
        XtraMessageBox.Show(Properties.StrResources.stCosmosHistoryUpdateNoSiteId);
        return;
      }

      this.btnUpdateDeckHistory.Enabled = false;
      try
      {
        bool isLoggedIn = await Login();
        if (isLoggedIn)
        {
          this.DoGetDeckHistory();
          if (_DeckHistory?.Measurements?.Count > 0)
          {
            _Blast.UndoManager.BeginTransaction(Galmevo.SPCommon.Properties.StrResources.stCosmosUpdateDeckMeasurementHistory);
            _Blast.UndoManager.MarkForEditUndo(_Hole);

            _Hole.CosmosMeasurements.MergeDeckMeasurements(_DeckHistory.Measurements);
            
            _Blast.UndoManager.CommitTransaction();

            _Hole.Owner.IsDirty = true;
            NotificationMgr.PostNotification(new NotificationProjectChanged(true));

            this.gridCosmosDeckHistory.RefreshDataSource();
          }
        }
      }
      finally
      {
        this.btnUpdateDeckHistory.Enabled = true;
      }
    }

    /// <summary>
    /// Runs the deck history request behind a wait form and blocks until the worker's continuation
    /// closes it. A busy worker makes this a no-op.
    /// </summary>
    private void DoGetDeckHistory()
    {
      if (!this.backgroundWorkerDeckHistory.IsBusy)
      {
        this.splashScreenManager.ShowWaitForm();
        this.splashScreenManager.SetWaitFormDescription(Galmevo.SPCommon.Properties.StrResources.stCosmosRetrievingDeckHistory);
        this.splashScreenManager.Invalidate();

        this.backgroundWorkerDeckHistory.RunWorkerAsync();

        this.splashScreenManager.WaitForSplashFormClose();
      }
    }

    /// <summary>
    /// Starts GetDeckDataAsync and handles its outcome in a continuation. Unlike the hole history
    /// worker, this one reports every error, including API errors, as a server error before closing
    /// the wait form.
    /// </summary>
    private void backgroundWorkerDeckHistory_DoWork(object sender, DoWorkEventArgs e)
    {
      bool isServerError = true;

      // We have to retrieve both:
      // - the measurements
      // - the reference data (product hierarchy) for this site.

      var dataContinuation = GetDeckDataAsync().ContinueWith(t =>
      {
        Exception error = t.Exception;
        if (error == null && t.IsCanceled)
          error = new TaskCanceledException();

        if (error == null)
        {
          if (_Products != null)
          {
          }
        }
        else
        {
          IWin32Window parent = this;
          HandleException(error, isServerError, parent, _SelectedSiteID, this._Hole.Guid);
        }

        this.splashScreenManager.CloseWaitForm();
      });
    }

    /// <summary>
    /// Loads the site's products and then the hole's deck measurements, one after the other.
    /// _DeckHistory is cleared first, so it stays null if the deck request throws.
    /// </summary>
    private async Task GetDeckDataAsync()
    {
      _DeckHistory = null;

      // 1 - Products

      ReferenceDataApi referenceApi = new ReferenceDataApi(CosmosConfiguration.ExternalApiUri().AbsoluteUri);
      referenceApi.Configuration.AccessToken = CosmosAuthenticator.Instance.ActiveLogin.AccessToken;

      // This continuation does not rethrow, so a failed product request does not stop the deck
      // request, and _Products keeps its previous value.
      await ProductService.GetProducts(_SelectedSiteID).ContinueWith(t =>
      {
        Exception error = t.Exception;
        if (error == null && t.IsCanceled)
          error = new TaskCanceledException();

        if (error == null)
        {
          _Products = t.Result;
          CosmosProductLookup.SetCosmosId(_Products, null);
        }
      });


      // 2 - Deck measurements

      DeckMeasurementApi deckApi = new DeckMeasurementApi(CosmosConfiguration.ExternalApiUri().AbsoluteUri);
      deckApi.Configuration.AccessToken = CosmosAuthenticator.Instance.ActiveLogin.AccessToken;
      // An exception from this await faults the returned task, and the continuation in
      // backgroundWorkerDeckHistory_DoWork reports it.
      _DeckHistory = await deckApi.GetDeckMeasurementsForHoleAsync(_SelectedSiteID, _Hole.CosmosGuid ?? Guid.Empty);
    }

    /// <summary>
    /// Writes the hole's stored deck measurements to a CSV file, like the hole export but with a
    /// deck number column. The value column uses AugmentedValue rather than Value.
    /// </summary>
    private void btnExportDeckHistory_Click(object sender, EventArgs e)
    {
      if (_Hole?.CosmosMeasurements?.DeckMeasurements == null)
      {
        XtraMessageBox.Show(Galmevo.SPCommon.Properties.StrResources.stNothingToExport);
        return;
      }

      using (SaveFileDialog fileDialog = new SaveFileDialog())
      {
        fileDialog.Filter = Utilities.BuildFilter(Galmevo.SPCommon.Properties.StrResources.stCsvFiles, "*.csv");
        fileDialog.DefaultExt = "csv";
        if (fileDialog.ShowDialog(this) == DialogResult.OK)
        {
          using (var csvWriter = new CSVWriter(fileDialog.FileName, false))
          {
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stHoleId);
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stDeckNo);
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stProperty);
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stValue);
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stTimeOccurred);
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stDeviceName);
            csvWriter.WriteItem(Galmevo.SPCommon.Properties.StrResources.stEquipmentName);
            csvWriter.NewLine();

            foreach (SPCosmosDeckMeasurement measurement in _Hole.CosmosMeasurements.DeckMeasurements)
            {
              csvWriter.WriteItem(measurement.HoleName);
              csvWriter.WriteItem(measurement.DeckNumber);
              csvWriter.WriteItem(measurement.Property);
              csvWriter.WriteItem(measurement.AugmentedValue);
              csvWriter.WriteItem(measurement.TimeOccurred);
              csvWriter.WriteItem(measurement.DeviceName);
              csvWriter.WriteItem(measurement.EquipmentName);
              csvWriter.NewLine();
            }
          }
        }
      }
    }

    /// <summary>
    /// Formats the deck history grid. Time values are shown as local time in the "g" pattern.
    /// Horizon and Length values are shown as lengths, and Weight values as weights, each with one
    /// decimal. Other properties and non-numeric values keep the default text.
    /// </summary>
    private void gridView4_CustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
    {
      if (e.Column == this.gridCosmosDeckTimeOccurred && e.Value is DateTime)
      {
        DateTime utc = (DateTime)e.Value;
        e.DisplayText = utc.ToLocalTime().ToString("g");
      }
      else if (e.Column == this.gridCosmosDeckValue)
      {
        // The grid row is matched to DeckMeasurements by ListSourceRowIndex.
        var measurement = _Hole?.CosmosMeasurements?.DeckMeasurements[e.ListSourceRowIndex];
        if (measurement == null)
        {
          return;
        }

        double val;
        if (Double.TryParse(measurement.Value, out val))
        {
          if (measurement.Property == SPCosmosDeckMeasurement.DeckPropertyEnum.Horizon || measurement.Property == SPCosmosDeckMeasurement.DeckPropertyEnum.Length)
          {
            e.DisplayText = UnitsMgr.DisplayStrWithUnits(val, UnitType.Length, "F1");
          }
          else if (measurement.Property == SPCosmosDeckMeasurement.DeckPropertyEnum.Weight)
          {
            e.DisplayText = UnitsMgr.DisplayStrWithUnits(val, UnitType.Weight, "F1");
          }
        }
      }
    }
    #endregion

    #region Cosmos Init History
    /// <summary>
    /// Runs the interactive Cosmos login with this form as owner and then renews the licence
    /// activation. It returns true only for a Success status. Any exception is logged and shown as
    /// a server error with no site or hole id, and the login counts as failed.
    /// </summary>
    private async Task<bool> Login()
    {
      try
      {
        LoginResult loginResult = await CosmosAuthenticator.Instance.AuthenticateWithUserLogin(this);

        CosmosLicenceMgr.SilentRenewActivation();

        return (loginResult.Status == LoginResultStatus.Success);
      }
      catch (Exception ex)
      {
        IWin32Window parent = this;
        HandleException(ex, true, parent);

        // The error is reported and the login counts as unsuccessful. The calling button's
        // finally block still re-enables it.
        return false;
      }
    }

    /// <summary>
    /// Reports whether the blast's resources accept rid, and returns false instead of throwing when
    /// the check fails.
    /// </summary>
    private bool ValidRID(string rid)
    {
      try
      {
        return (_Blast.Resources.CheckResource(rid));
      }
      catch (Exception)
      {
        return false;
      }
    }


    #endregion
    void btnUpdateInitiators_Click(object sender, EventArgs e)
    {
    }


}
}
