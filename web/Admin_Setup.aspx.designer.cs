public partial class Admin_Setup
{
    protected global::controls_module_setup setup1;
}
