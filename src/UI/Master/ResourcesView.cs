/*
 * Edits a table of rows with a code, a description and an active flag, working on SQL Server
 * directly through SqlClient. ResourcesView only creates a ResourcesEditor for the "Resources"
 * table. The editor looks up the window's controls by name, subscribes their events and binds the
 * table's rows to the grid through an ObservableCollection. A mode flow governs it: picking a row
 * shows it read-only, Create or Modify unlocks the fields, and Save inserts or updates in the
 * database before touching the list. Delete runs in the database first and then on the list, and
 * search swaps the grid's source for a filtered copy.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Ralvenor.Helpers;
using System.Data.SqlClient;
using System.Linq;


namespace Ralvenor.UI.Master
{
    /// <summary>
    /// Row of the Resources or Operators table; Id is the identity key for update and delete, and
    /// Code is not checked for uniqueness here.
    /// </summary>
    public class Resource
    {
        /// <summary>
        /// Filled from the table's identity column on load, and from SCOPE_IDENTITY after an
        /// insert.
        /// </summary>
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
    }

    public partial class ResourcesView : Window
    {
        public ResourcesView()
        {
            InitializeComponent();
            // The editor is not kept in a field; it stays reachable through the event handlers it
            // subscribes on the window's controls.
            new ResourcesEditor(this, "Resources");
        }
    }

    /// <summary>
    /// Behaviour of ResourcesView and OperatorsView, whose XAML name the same controls, on the rows
    /// (code, description, active) of the table given.
    /// </summary>
    public class ResourcesEditor
    {
        /// <summary>
        /// Table name written into every SQL statement; the caller shown passes "Resources".
        /// </summary>
        private readonly string _table;
        private readonly DataGrid dgOperarios;
        private readonly TextBox txtSearch, txtCodigo, txtDescripcion;
        private readonly CheckBox cbActivo;
        private readonly Button btnSearch, btnCrear, btnModificar, btnBorrar, btnGuardar;
        private ObservableCollection<Resource> _resourcesList;
        private Resource _selectedResource;
        private readonly string _connectionString;
        /// <summary>
        /// True between Create or Modify and a successful Save; while set, clicking the grid
        /// changes neither the fields nor, while modifying, the record that Save updates.
        /// </summary>
        private bool _isEditing = false;
        /// <summary>
        /// Only matters while _isEditing is set: it makes Save insert instead of update, and lets
        /// grid clicks still change _selectedResource.
        /// </summary>
        private bool _isNew = false; // true cuando se está creando un nuevo registro
        private DataBaseConnection dbCnn = new DataBaseConnection();


        public ResourcesEditor(Window window, string table)
        {
            _table = table;
            // A name missing from the window leaves its field null, so the first use of it, such
            // as an event subscription, throws.
            dgOperarios = (DataGrid)window.FindName("dgOperarios");
            txtSearch = (TextBox)window.FindName("txtSearch");
            txtCodigo = (TextBox)window.FindName("txtCodigo");
            txtDescripcion = (TextBox)window.FindName("txtDescripcion");
            cbActivo = (CheckBox)window.FindName("cbActivo");
            btnSearch = (Button)window.FindName("btnSearch");
            btnCrear = (Button)window.FindName("btnCrear");
            btnModificar = (Button)window.FindName("btnModificar");
            btnBorrar = (Button)window.FindName("btnBorrar");
            btnGuardar = (Button)window.FindName("btnGuardar");

            // Read once; each database operation opens and closes its own connection with it.
            _connectionString = dbCnn.GetSQLConnectionString();

            // Suscribir eventos
            dgOperarios.SelectionChanged += dgOperarios_SelectionChanged;
            btnSearch.Click += btnSearch_Click;
            btnCrear.Click += btnCrear_Click;
            btnModificar.Click += btnModificar_Click;
            btnBorrar.Click += btnBorrar_Click;
            btnGuardar.Click += btnGuardar_Click;

            // Cargar datos iniciales
            LoadData();
            // Starts with empty fields, the active box checked, no selection and no editing mode,
            // with the fields locked.
            ClearFields();
            SetFieldsEnabled(false);
        }

        // -------------------------
        // Carga de datos
        // -------------------------
        private void LoadData()
        {
            // A new collection is built on each call, and the grid is rebound to it at the end.
            _resourcesList = new ObservableCollection<Resource>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                // Rows come ordered by Code; GetString and GetBoolean need non-null columns, and a
                // NULL value makes the read throw.
                string query = $"SELECT Id, Code, Description, Active FROM {_table} ORDER BY Code";
                SqlCommand cmd = new SqlCommand(query, conn);
                conn.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    _resourcesList.Add(new Resource
                    {
                        Id = reader.GetInt32(0),
                        Code = reader.GetString(1),
                        Description = reader.GetString(2),
                        Active = reader.GetBoolean(3)
                    });
                }
            }

            dgOperarios.ItemsSource = _resourcesList;
        }

        // -------------------------
        // Eventos selección
        // -------------------------
        private void dgOperarios_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var resource = dgOperarios.SelectedItem as Resource;
            // If not editing, the click changes both the record and the fields. If creating, only
            // _selectedResource follows the click, and Save ignores it because it inserts. If
            // modifying, nothing changes.
            if (resource != null && (_isNew || !_isEditing))
            {
                _selectedResource = resource;
                // Si no estamos editando, mostrar los datos en los campos
                if (!_isEditing)
                {
                    ShowResourceData(resource);
                    SetFieldsEnabled(false);
                }
            }
        }

        private void ShowResourceData(Resource resource)
        {
            txtCodigo.Text = resource.Code;
            txtDescripcion.Text = resource.Description;
            cbActivo.IsChecked = resource.Active;
        }

        private void ClearFields()
        {
            txtCodigo.Clear();
            txtDescripcion.Clear();
            // New records default to active; ClearFields also drops the selection and both mode
            // flags, so calling it ends any editing mode.
            cbActivo.IsChecked = true;
            _selectedResource = null;
            _isNew = false;
            _isEditing = false;
        }

        private void SetFieldsEnabled(bool enabled)
        {
            txtCodigo.IsEnabled = enabled;
            txtDescripcion.IsEnabled = enabled;
            cbActivo.IsEnabled = enabled;
        }


        //boton crear
        private void btnCrear_Click(object sender, RoutedEventArgs e)
        {
            // ClearFields runs before the flags are set, because it resets both flags to false.
            ClearFields();
            SetFieldsEnabled(true);
            _isEditing = true;
            _isNew = true;
            txtCodigo.Focus();
        }


        //boton modificar

        private void btnModificar_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedResource == null)
            {
                MessageBox.Show("Debe seleccionar un recurso para modificar.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Only unlocks the fields; nothing is stored until Save.
            SetFieldsEnabled(true);
            _isEditing = true;
            _isNew = false;
        }


        //boton borrar
        private void btnBorrar_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedResource == null)
            {
                MessageBox.Show("Debe seleccionar un recurso para eliminar.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var confirm = MessageBox.Show($"¿Está seguro de eliminar el recurso '{_selectedResource.Description}'?", "Confirmar eliminación", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirm == MessageBoxResult.Yes)
            {
                // Row is deleted from the database before it is removed from the list; if that
                // fails, the list stays unchanged.
                try { DeleteResource(_selectedResource.Id); }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error al eliminar el registro: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Removing the row from _resourcesList updates the bound grid; ClearFields then
                // drops the selection and leaves any editing mode.
                _resourcesList.Remove(_selectedResource);
                ClearFields();
                SetFieldsEnabled(false);
            }
        }

        private void DeleteResource(int id)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                // Deletes by Id, so other rows with the same Code stay.
                string query = $"DELETE FROM {_table} WHERE Id = @Id";
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@Id", id);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }


        //guardar
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Save acts only after Create or Modify has set _isEditing.
            if (!_isEditing)
            {
                MessageBox.Show("No hay cambios pendientes por guardar.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Validaciones básicas
            if (string.IsNullOrWhiteSpace(txtCodigo.Text) || string.IsNullOrWhiteSpace(txtDescripcion.Text))
            {
                MessageBox.Show("El código y la descripción son obligatorios.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string code = txtCodigo.Text.Trim();
            string desc = txtDescripcion.Text.Trim();
            // A null IsChecked, the third state of a three-state box, is saved as inactive.
            bool active = cbActivo.IsChecked ?? false;

            if (_isNew)
            {
                // Insertar nuevo
                int newId;
                try { newId = InsertResource(code, desc, active); }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error al insertar el registro: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // A zero Id means the insert batch returned no identity, and it is treated as a
                // failure; editing mode stays on so the user can retry.
                if (newId > 0)
                {
                    // Agregar a la lista y seleccionar
                    var newRes = new Resource { Id = newId, Code = code, Description = desc, Active = active };
                    _resourcesList.Add(newRes);
                    // Selecting the new row fires SelectionChanged while _isNew and _isEditing are
                    // still true, so _selectedResource becomes the new row and the typed fields
                    // are left as they are.
                    dgOperarios.SelectedItem = newRes;
                }
                else
                {
                    MessageBox.Show("Error al insertar el registro.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else
            {
                // Actualizar existente
                if (_selectedResource == null)
                {
                    MessageBox.Show("Error: no hay recurso seleccionado para modificar.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                bool updated;
                try { updated = UpdateResource(_selectedResource.Id, code, desc, active); }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error al actualizar el registro: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (updated)
                {
                    // The in-memory row changes only after the database reports a matched row.
                    // Resource raises no change notifications, so Items.Refresh is what redraws
                    // the edited values.
                    _selectedResource.Code = code;
                    _selectedResource.Description = desc;
                    _selectedResource.Active = active;
                    // Actualizar la fila en el DataGrid
                    dgOperarios.Items.Refresh();
                }
                else
                {
                    // Zero rows matched the Id; the fields stay unlocked and the flags set, so
                    // Save can be retried.
                    MessageBox.Show("Error al actualizar el registro.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            // Finalizar edición
            SetFieldsEnabled(false);
            // Only reached on success; every failure path above returned earlier with editing mode
            // still on.
            _isEditing = false;
            _isNew = false;
            MessageBox.Show("Datos guardados correctamente.", "Éxito", MessageBoxButton.OK, MessageBoxImage.Information);
        }


        private int InsertResource(string code, string description, bool active)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                // One batch inserts the row with the server's current time and then selects
                // SCOPE_IDENTITY, the identity created by this insert in this scope, which
                // ExecuteScalar returns.
                string query = $@"INSERT INTO {_table} (Code, Description, Active, FechaCreacion)
                                 VALUES (@Code, @Description, @Active, GETDATE());
                                 SELECT SCOPE_IDENTITY();";
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@Code", code);
                cmd.Parameters.AddWithValue("@Description", description);
                cmd.Parameters.AddWithValue("@Active", active);
                conn.Open();
                object result = cmd.ExecuteScalar();
                // SCOPE_IDENTITY comes back as a numeric value, so Convert.ToInt32 turns it into
                // an int; null or DBNull becomes 0, which Save reads as failure.
                return (result != null && result != DBNull.Value) ? Convert.ToInt32(result) : 0;
            }
        }

        private bool UpdateResource(int id, string code, string description, bool active)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                string query = $@"UPDATE {_table} SET
                                    Code = @Code,
                                    Description = @Description,
                                    Active = @Active,
                                    FechaModificacion = GETDATE()
                                 WHERE Id = @Id";
                SqlCommand cmd = new SqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@Id", id);
                cmd.Parameters.AddWithValue("@Code", code);
                cmd.Parameters.AddWithValue("@Description", description);
                cmd.Parameters.AddWithValue("@Active", active);
                conn.Open();
                // The affected row count is 1 when the Id exists and 0 when it does not, so the
                // result tells Save whether anything was stored.
                int rows = cmd.ExecuteNonQuery();
                return rows > 0;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Filtering happens only on the button click; an empty box rebinds the grid to the
            // full collection.
            string filter = txtSearch.Text.Trim().ToLower();
            if (string.IsNullOrEmpty(filter))
            {
                dgOperarios.ItemsSource = _resourcesList;
                return;
            }

            // A case-insensitive match on code or description: "mot" matches the code "MOT-01".
            // ToList gives the grid a separate list, which no longer follows changes to
            // _resourcesList until an empty search rebinds the full collection.
            var filtered = _resourcesList.Where(r =>
                r.Code.ToLower().Contains(filter) ||
                r.Description.ToLower().Contains(filter)
            ).ToList();

            dgOperarios.ItemsSource = filtered;
        }
    }
}
