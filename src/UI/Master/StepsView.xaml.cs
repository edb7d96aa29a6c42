/*
 * Lets the user browse, create, modify and delete production steps in a grid with a detail form
 * beside it. The constructor builds the chain from connection string to data access object,
 * repository and service, then loads every step into an observable list bound to the grid. Two
 * flags drive the form: _isEditing marks pending input, and _isNew tells save whether to insert or
 * update. Crear and Modificar open the form. Guardar and Borrar call the service and then mirror a
 * successful change in the in-memory list instead of reloading, and the search box swaps the grid
 * source for a filtered copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;

namespace Ralvenor.UI.Master
{
    public partial class StepsView : Window
    {
        /// <summary>
        /// The steps loaded at start-up, kept in step with the database by applying each successful
        /// insert, update and delete by hand.
        /// </summary>
        private ObservableCollection<Step> _StepList;
        /// <summary>
        /// The step shown in the form and the target of Modificar and Borrar; null after
        /// ClearFields.
        /// </summary>
        private Step _selectedStep;
        /// <summary>
        /// Both flags true means creating; _isEditing alone means modifying _selectedStep; both
        /// false means the form is read-only.
        /// </summary>
        private bool _isEditing = false;
        private bool _isNew = false;
        DataBaseConnection dbCnn = new DataBaseConnection();
        private readonly string _connectionString;
        private StepDao stepDao;
        private StepRepository stepRepo;
        private StepService stepService;
        public StepsView()
        {
            InitializeComponent();

            _connectionString = dbCnn.GetSQLConnectionString();
            stepDao = new StepDao(_connectionString);
            stepRepo = new StepRepository(stepDao);
            stepService = new StepService(stepRepo);

            LoadData();
            // The form starts empty and locked, with no step selected until the user picks a row.
            ClearFields();
            SetFieldsEnabled(false);
            UpdateHelpPanels();
        }

        private void LoadData()
        {
            _StepList = new ObservableCollection<Step>(stepService.GetAllSteps());
            dgSteps.ItemsSource = _StepList;
        }

        private void dgSteps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While modifying, a new selection leaves both _selectedStep and the form untouched,
            // so a later save applies the form to the step being modified.
            if (dgSteps.SelectedItem is Step seleccionado && (_isNew || !_isEditing))
            {
                _selectedStep = seleccionado;
                if (!_isEditing)
                {
                    ShowStepData(seleccionado);
                    SetFieldsEnabled(false);
                }
            }
        }

        private void ShowStepData(Step step)
        {
            txtCodigo.Text = step.Code;
            txtDescripcion.Text = step.Description;
            txtNombreCorto.Text = step.ShortName;

            // A value other than 0, 1 or 2 leaves the radio buttons as they were.
            switch (step.ProcessType)
            {
                case 0: rbLoteFijo.IsChecked = true; break;
                case 1: rbPorUnidad.IsChecked = true; break;
                case 2: rbLoteVariable.IsChecked = true; break;
            }

            txtTiempoBase.Text = step.BaseTime.ToString();
            txtCapacidadLote.Text = step.BatchCapacity.ToString();
            txtTiempoPorUnidad.Text = step.TimePerUnit.ToString();

            // The unit is matched by the item's displayed text; if no item matches, the previous
            // selection stays.
            foreach (ComboBoxItem item in cbUnidadMedida.Items)
            {
                if (item.Content.ToString() == step.UnitOfMeasure)
                {
                    cbUnidadMedida.SelectedItem = item;
                    break;
                }
            }

            txtCentroTrabajo.Text = step.WorkCenter;
            txtOperariosRequeridos.Text = step.RequiredOperators.ToString();
            cbActivo.IsChecked = step.IsActive;
            txtNotas.Text = step.Notes;

            UpdateHelpPanels();
        }

        private void ClearFields()
        {
            txtCodigo.Clear();
            txtDescripcion.Clear();
            txtNombreCorto.Clear();
            rbLoteFijo.IsChecked = true;
            txtTiempoBase.Clear();
            txtCapacidadLote.Clear();
            txtTiempoPorUnidad.Clear();
            // Operators default to 1, the same value save falls back to when that box does not
            // parse.
            cbUnidadMedida.SelectedIndex = 0;
            txtCentroTrabajo.Clear();
            txtOperariosRequeridos.Text = "1";
            cbActivo.IsChecked = true;
            txtNotas.Clear();
            // Clearing also drops the selection and leaves any create or modify mode, so callers
            // that start editing must set the flags afterwards.
            _selectedStep = null;
            _isNew = false;
            _isEditing = false;
            UpdateHelpPanels();
        }

        private void SetFieldsEnabled(bool enabled)
        {
            txtCodigo.IsEnabled = enabled;
            txtDescripcion.IsEnabled = enabled;
            txtNombreCorto.IsEnabled = enabled;
            rbLoteFijo.IsEnabled = enabled;
            rbPorUnidad.IsEnabled = enabled;
            rbLoteVariable.IsEnabled = enabled;
            txtTiempoBase.IsEnabled = enabled;
            txtCapacidadLote.IsEnabled = enabled;
            txtTiempoPorUnidad.IsEnabled = enabled;
            cbUnidadMedida.IsEnabled = enabled;
            txtCentroTrabajo.IsEnabled = enabled;
            txtOperariosRequeridos.IsEnabled = enabled;
            cbActivo.IsEnabled = enabled;
            txtNotas.IsEnabled = enabled;
        }

        private void TipoProceso_Changed(object sender, RoutedEventArgs e)
        {
            UpdateHelpPanels();
        }

        private void UpdateHelpPanels()
        {
            // Each help panel follows its own radio button, and a panel whose button is unchecked
            // collapses.
            pnlAyudaLoteFijo.Visibility = rbLoteFijo.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            pnlAyudaPorUnidad.Visibility = rbPorUnidad.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            pnlAyudaLoteVariable.Visibility = rbLoteVariable.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnCrear_Click(object sender, RoutedEventArgs e)
        {
            ClearFields();
            SetFieldsEnabled(true);
            // These are set after ClearFields because it resets both flags.
            _isEditing = true;
            _isNew = true;
            txtCodigo.Focus();
        }

        private void btnModificar_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedStep == null)
            {
                MessageBox.Show("Debe seleccionar un step para modificar.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // The form already shows _selectedStep, so the user edits its current values.
            SetFieldsEnabled(true);
            _isEditing = true;
            _isNew = false;
        }

        private void btnBorrar_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedStep == null)
            {
                MessageBox.Show("Debe seleccionar un step para eliminar.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var result = MessageBox.Show($"¿Está seguro de eliminar el step '{_selectedStep.Description}'?",
                                         "Confirmar eliminación",
                                         MessageBoxButton.YesNo,
                                         MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // The row is removed from the list only when DeleteStep succeeds.
                if (!DeleteStep(_selectedStep.Code)) return;
                _StepList.Remove(_selectedStep);
                btnSearch_Click(sender, e);
                ClearFields();
                SetFieldsEnabled(false);
            }
        }

        private bool DeleteStep(string code)
        {
            bool deleted = stepService.DeleteStep(code);
            if (deleted)
                MessageBox.Show("Paso eliminado correctamente.", "Éxito", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show("Paso al eliminar el step.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            // True only when the service reports success; the user sees a message in either case.
            return deleted;
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Save only acts after Crear or Modificar has put the form into editing mode.
            if (!_isEditing)
            {
                MessageBox.Show("No hay cambios pendientes por guardar.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(txtCodigo.Text) || string.IsNullOrWhiteSpace(txtDescripcion.Text))
            {
                MessageBox.Show("El código y la descripción son obligatorios.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string codigo = txtCodigo.Text.Trim();
            string descripcion = txtDescripcion.Text.Trim();
            string nombreCorto = txtNombreCorto.Text.Trim();
            // rbLoteFijo gives 0, rbPorUnidad gives 1, and anything else gives 2, the same codes
            // that ShowStepData maps back to the buttons.
            int tipoProceso = rbLoteFijo.IsChecked == true ? 0 : rbPorUnidad.IsChecked == true ? 1 : 2;
            // Text that does not parse becomes 0, so a time box holding "abc" saves 0. TryParse
            // without a culture argument uses the current culture, so the decimal separator
            // follows the user's settings.
            decimal tiempoBase = decimal.TryParse(txtTiempoBase.Text, out decimal tb) ? tb : 0;
            int capacidadLote = int.TryParse(txtCapacidadLote.Text, out int cl) ? cl : 0;
            decimal tiempoPorUnidad = decimal.TryParse(txtTiempoPorUnidad.Text, out decimal tpu) ? tpu : 0;
            // Null when no combo item is selected.
            string unidadMedida = (cbUnidadMedida.SelectedItem as ComboBoxItem)?.Content.ToString();
            string centroTrabajo = txtCentroTrabajo.Text.Trim();
            int operarios = int.TryParse(txtOperariosRequeridos.Text, out int op) ? op : 1;
            bool activo = cbActivo.IsChecked == true;
            string notas = txtNotas.Text.Trim();

            if (_isNew)
            {
                Step step = new Step(codigo, descripcion, shortName: nombreCorto, processType: tipoProceso, baseTime: tiempoBase, batchCapacity: capacidadLote, timePerUnit: tiempoPorUnidad, unitOfMeasure: unidadMedida, workCenter: centroTrabajo, requiredOperators: operarios, isActive: activo, notes: notas);

                // Only a positive result counts as an insert; otherwise the method returns before
                // the flags reset, so the form stays open with the user's input.
                int indice = InsertStep(step);
                if (indice > 0)
                {
                    Step addedStep = new Step(codigo, descripcion, shortName: nombreCorto, processType: tipoProceso, baseTime: tiempoBase, batchCapacity: capacidadLote, timePerUnit: tiempoPorUnidad, unitOfMeasure: unidadMedida, workCenter: centroTrabajo, requiredOperators: operarios, isActive: activo, notes: notas);
                    _StepList.Add(addedStep);
                    btnSearch_Click(sender, e);
                    // Selecting the new row raises SelectionChanged while _isNew is still true, so
                    // _selectedStep points at it, but the form, which already holds the same
                    // values, is not rewritten.
                    dgSteps.SelectedItem = addedStep;
                }
                else
                {
                    MessageBox.Show("Error al insertar el registro.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else
            {
                if (_selectedStep == null)
                {
                    MessageBox.Show("Error: no hay step seleccionado para modificar.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // A failed update returns before the flags reset, leaving the form editable for
                // another try.
                bool actualizado = UpdateStep(_selectedStep.Id, codigo, descripcion, nombreCorto, tipoProceso, tiempoBase, capacidadLote, tiempoPorUnidad, unidadMedida, centroTrabajo, operarios, activo, notas);
                if (actualizado)
                {
                    // The selected row object is changed in place and then Items.Refresh redraws
                    // the grid.
                    _selectedStep.Code = codigo;
                    _selectedStep.Description = descripcion;
                    _selectedStep.ShortName = nombreCorto;
                    _selectedStep.ProcessType = tipoProceso;
                    _selectedStep.BaseTime = tiempoBase;
                    _selectedStep.BatchCapacity = capacidadLote;
                    _selectedStep.TimePerUnit = tiempoPorUnidad;
                    _selectedStep.UnitOfMeasure = unidadMedida;
                    _selectedStep.WorkCenter = centroTrabajo;
                    _selectedStep.RequiredOperators = operarios;
                    _selectedStep.IsActive = activo;
                    _selectedStep.Notes = notas;
                    dgSteps.Items.Refresh();
                }
                else
                {
                    MessageBox.Show("Error al actualizar el registro.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            SetFieldsEnabled(false);
            _isEditing = false;
            _isNew = false;
            MessageBox.Show("Datos guardados correctamente.", "Éxito", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Passes the service's result through; btnGuardar treats any value above 0 as success.
        /// </summary>
        private int InsertStep(Step step)
        {
            return stepService.InsertStep(step);
        }

        private bool UpdateStep(int id, string codigo, string descripcion, string nombreCorto, int tipoProceso, decimal tiempoBase, int capacidadLote, decimal tiempoPorUnidad, string unidadMedida, string centroTrabajo, int operarios, bool activo, string notas)
        {
            Step step = new Step(codigo, descripcion, shortName: nombreCorto, processType: tipoProceso, baseTime: tiempoBase, batchCapacity: capacidadLote, timePerUnit: tiempoPorUnidad, unitOfMeasure: unidadMedida, workCenter: centroTrabajo, requiredOperators: operarios, isActive: activo, notes: notas);

            return stepService.UpdateStep(step);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Both the filter and the fields are lower-cased, so matching ignores case; for
            // example, "mol" matches the code "MOL-01".
            string filter = txtSearch.Text.Trim().ToLower();

            if (string.IsNullOrEmpty(filter))
            {
                // An empty filter rebinds the live observable list, so later adds and removes
                // appear in the grid directly.
                dgSteps.ItemsSource = _StepList;
                return;
            }

            var filtered = _StepList
                .Where(p => p.Code.ToLower().Contains(filter)
                         || p.Description.ToLower().Contains(filter))
                .ToList();

            // The grid now shows a detached list copy, so Crear and Borrar run the search again
            // after changing _StepList.
            dgSteps.ItemsSource = filtered;
        }
    }
}
