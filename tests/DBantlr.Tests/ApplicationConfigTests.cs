/*
 * Seeds system parameters, location types and application forms, then checks that
 * ApplicationConfig's binders fill drop-down lists from those rows. It also checks that the
 * form-configuration query filters by location type, application type and form type.
 */
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using DataAccess;
using Xunit;

namespace DBantlr.Tests
{
    /// <summary>
    /// Sharing the "site" collection makes xUnit run these tests one after another with the other
    /// site tests, against the same database.
    /// </summary>
    [Collection("site")]
    public class ApplicationConfigTests
    {
        [Fact]
        public void BindersAndTheFormConfigurationReadTheApplicationsSetup()
        {
            // Both app-type binders read these two AppType rows, showing pname as text and pvalue
            // as value, in insertion order.
            CallerData.Exec("INSERT INTO system_parameters (parameter_name, pname, pvalue) VALUES ('AppType', 'New', 'N'), ('AppType', 'Renewal', 'R')");
            CallerData.Exec("INSERT INTO location_types (int_loc_type_id, vchr_loc_type) VALUES (1, 'Urban'), (2, 'Rural')");
            // Forms 10 and 11 belong to application 7 and form 12 to application 8. Only form 10
            // is urban (location 1), type N and Main, so the form query below returns one row.
            CallerData.Exec(@"INSERT INTO app_forms (int_app_formid, int_application_id, int_loc_type_id, vchr_app_type, vchr_app_formtitle,
                vchr_app_form_desc, vchr_app_form_type, int_req_min_pages, int_req_max_pages)
                VALUES (10, 7, 1, 'N', 'Form A', 'first', 'Main', 1, 3), (11, 7, 2, 'N', 'Form B', 'second', 'Main', 2, 4), (12, 8, 1, 'N', 'Form C', 'third', 'Annex', 1, 1)");
            ApplicationConfig config = new ApplicationConfig();
            DropDownList types = new DropDownList(), appTypes = new DropDownList(), locations = new DropDownList(), forms = new DropDownList();

            config.BindDropdown("AppType", types);
            config.BindDropdownAppType("AppType", appTypes);
            config.BindLocTypeDropdown(locations);
            // Application 7 must leave out Form C, which belongs to application 8.
            config.BindDropdownAppForm(forms, 7);
            DataTable urbanMain = config.SelectApplicationconfig(config, 1, "N", "Main").Tables[0];

            Assert.Equal("New=N,Renewal=R", CallerData.Items(types));
            Assert.Equal("New=N,Renewal=R", CallerData.Items(appTypes));
            Assert.Equal("Urban=1,Rural=2", CallerData.Items(locations));
            Assert.Equal("Form A=10,Form B=11", CallerData.Items(forms));
            Assert.Single(urbanMain.Rows);
            // The row holds the form id, title, description, form type and the minimum and maximum
            // page counts, in that order.
            Assert.Equal(new object[] { 10, "Form A", "first", "Main", 1, 3 }, urbanMain.Rows[0].ItemArray);
        }
    }
}
