namespace CalvoLio.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CalvoLio.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string about_contact {
            get {
                return ResourceManager.GetString("about_contact", resourceCulture);
            }
        }
        
        public static string about_title {
            get {
                return ResourceManager.GetString("about_title", resourceCulture);
            }
        }
        
        public static string app_name {
            get {
                return ResourceManager.GetString("app_name", resourceCulture);
            }
        }
        
        public static string auto_fix {
            get {
                return ResourceManager.GetString("auto_fix", resourceCulture);
            }
        }
        
        public static string auto_raw_upsell {
            get {
                return ResourceManager.GetString("auto_raw_upsell", resourceCulture);
            }
        }
        
        public static string auto_raw_upsell_dismiss {
            get {
                return ResourceManager.GetString("auto_raw_upsell_dismiss", resourceCulture);
            }
        }
        
        public static string auto_raw_upsell_learnmore {
            get {
                return ResourceManager.GetString("auto_raw_upsell_learnmore", resourceCulture);
            }
        }
        
        public static string auto_summary {
            get {
                return ResourceManager.GetString("auto_summary", resourceCulture);
            }
        }
        
        public static string auto_summary_location {
            get {
                return ResourceManager.GetString("auto_summary_location", resourceCulture);
            }
        }
        
        public static string auto_summary_locations {
            get {
                return ResourceManager.GetString("auto_summary_locations", resourceCulture);
            }
        }
        
        public static string auto_summary_no_locations {
            get {
                return ResourceManager.GetString("auto_summary_no_locations", resourceCulture);
            }
        }
        
        public static string autoupload_add {
            get {
                return ResourceManager.GetString("autoupload_add", resourceCulture);
            }
        }
        
        public static string autoupload_existing_name {
            get {
                return ResourceManager.GetString("autoupload_existing_name", resourceCulture);
            }
        }
        
        public static string autoupload_folder {
            get {
                return ResourceManager.GetString("autoupload_folder", resourceCulture);
            }
        }
        
        public static string autoupload_folderdepth {
            get {
                return ResourceManager.GetString("autoupload_folderdepth", resourceCulture);
            }
        }
        
        public static string autoupload_foldermissing {
            get {
                return ResourceManager.GetString("autoupload_foldermissing", resourceCulture);
            }
        }
        
        public static string autoupload_locations {
            get {
                return ResourceManager.GetString("autoupload_locations", resourceCulture);
            }
        }
        
        public static string autoupload_redundant_child {
            get {
                return ResourceManager.GetString("autoupload_redundant_child", resourceCulture);
            }
        }
        
        public static string autoupload_redundant_parent {
            get {
                return ResourceManager.GetString("autoupload_redundant_parent", resourceCulture);
            }
        }
        
        public static string autoupload_remove {
            get {
                return ResourceManager.GetString("autoupload_remove", resourceCulture);
            }
        }
        
        public static string autoupload_title {
            get {
                return ResourceManager.GetString("autoupload_title", resourceCulture);
            }
        }
        
        public static string button_cancel {
            get {
                return ResourceManager.GetString("button_cancel", resourceCulture);
            }
        }
        
        public static string button_upload {
            get {
                return ResourceManager.GetString("button_upload", resourceCulture);
            }
        }
        
        public static string dialog_cancel {
            get {
                return ResourceManager.GetString("dialog_cancel", resourceCulture);
            }
        }
        
        public static string dialog_ok {
            get {
                return ResourceManager.GetString("dialog_ok", resourceCulture);
            }
        }
        
        public static string error_account_expired {
            get {
                return ResourceManager.GetString("error_account_expired", resourceCulture);
            }
        }
        
        public static string error_api {
            get {
                return ResourceManager.GetString("error_api", resourceCulture);
            }
        }
        
        public static string error_app_crash {
            get {
                return ResourceManager.GetString("error_app_crash", resourceCulture);
            }
        }
        
        public static string error_auth_expired {
            get {
                return ResourceManager.GetString("error_auth_expired", resourceCulture);
            }
        }
        
        public static string error_auth_problem_unknown {
            get {
                return ResourceManager.GetString("error_auth_problem_unknown", resourceCulture);
            }
        }
        
        public static string error_autoupload_folderdepth {
            get {
                return ResourceManager.GetString("error_autoupload_folderdepth", resourceCulture);
            }
        }
        
        public static string error_bandwidth_limit {
            get {
                return ResourceManager.GetString("error_bandwidth_limit", resourceCulture);
            }
        }
        
        public static string error_data {
            get {
                return ResourceManager.GetString("error_data", resourceCulture);
            }
        }
        
        public static string error_drop_folderdepth {
            get {
                return ResourceManager.GetString("error_drop_folderdepth", resourceCulture);
            }
        }
        
        public static string error_email_required {
            get {
                return ResourceManager.GetString("error_email_required", resourceCulture);
            }
        }
        
        public static string error_foldermissing {
            get {
                return ResourceManager.GetString("error_foldermissing", resourceCulture);
            }
        }
        
        public static string error_gallery_not_found {
            get {
                return ResourceManager.GetString("error_gallery_not_found", resourceCulture);
            }
        }
        
        public static string error_grant_invites {
            get {
                return ResourceManager.GetString("error_grant_invites", resourceCulture);
            }
        }
        
        public static string error_invalid_email {
            get {
                return ResourceManager.GetString("error_invalid_email", resourceCulture);
            }
        }
        
        public static string error_invalid_emailpassword {
            get {
                return ResourceManager.GetString("error_invalid_emailpassword", resourceCulture);
            }
        }
        
        public static string error_invalid_password {
            get {
                return ResourceManager.GetString("error_invalid_password", resourceCulture);
            }
        }
        
        public static string error_login_unknown {
            get {
                return ResourceManager.GetString("error_login_unknown", resourceCulture);
            }
        }
        
        public static string error_no_browser {
            get {
                return ResourceManager.GetString("error_no_browser", resourceCulture);
            }
        }
        
        public static string error_no_email_client {
            get {
                return ResourceManager.GetString("error_no_email_client", resourceCulture);
            }
        }
        
        public static string error_nonetwork {
            get {
                return ResourceManager.GetString("error_nonetwork", resourceCulture);
            }
        }
        
        public static string error_not_found {
            get {
                return ResourceManager.GetString("error_not_found", resourceCulture);
            }
        }
        
        public static string error_otp_incorrect {
            get {
                return ResourceManager.GetString("error_otp_incorrect", resourceCulture);
            }
        }
        
        public static string error_otp_required {
            get {
                return ResourceManager.GetString("error_otp_required", resourceCulture);
            }
        }
        
        public static string error_participant {
            get {
                return ResourceManager.GetString("error_participant", resourceCulture);
            }
        }
        
        public static string error_password_required {
            get {
                return ResourceManager.GetString("error_password_required", resourceCulture);
            }
        }
        
        public static string error_selection_album_size {
            get {
                return ResourceManager.GetString("error_selection_album_size", resourceCulture);
            }
        }
        
        public static string error_selection_folder_size {
            get {
                return ResourceManager.GetString("error_selection_folder_size", resourceCulture);
            }
        }
        
        public static string error_selection_size {
            get {
                return ResourceManager.GetString("error_selection_size", resourceCulture);
            }
        }
        
        public static string error_ssl {
            get {
                return ResourceManager.GetString("error_ssl", resourceCulture);
            }
        }
        
        public static string error_time_limit {
            get {
                return ResourceManager.GetString("error_time_limit", resourceCulture);
            }
        }
        
        public static string error_upload_duplicate {
            get {
                return ResourceManager.GetString("error_upload_duplicate", resourceCulture);
            }
        }
        
        public static string error_upload_duplicates {
            get {
                return ResourceManager.GetString("error_upload_duplicates", resourceCulture);
            }
        }
        
        public static string error_upload_filesize {
            get {
                return ResourceManager.GetString("error_upload_filesize", resourceCulture);
            }
        }
        
        public static string error_upload_missing {
            get {
                return ResourceManager.GetString("error_upload_missing", resourceCulture);
            }
        }
        
        public static string error_upload_photosize {
            get {
                return ResourceManager.GetString("error_upload_photosize", resourceCulture);
            }
        }
        
        public static string error_upload_unknown {
            get {
                return ResourceManager.GetString("error_upload_unknown", resourceCulture);
            }
        }
        
        public static string error_upload_unreadable {
            get {
                return ResourceManager.GetString("error_upload_unreadable", resourceCulture);
            }
        }
        
        public static string error_upload_videolength {
            get {
                return ResourceManager.GetString("error_upload_videolength", resourceCulture);
            }
        }
        
        public static string error_user_expired {
            get {
                return ResourceManager.GetString("error_user_expired", resourceCulture);
            }
        }
        
        public static string login_cancel {
            get {
                return ResourceManager.GetString("login_cancel", resourceCulture);
            }
        }
        
        public static string login_email {
            get {
                return ResourceManager.GetString("login_email", resourceCulture);
            }
        }
        
        public static string login_forgot_password {
            get {
                return ResourceManager.GetString("login_forgot_password", resourceCulture);
            }
        }
        
        public static string login_login {
            get {
                return ResourceManager.GetString("login_login", resourceCulture);
            }
        }
        
        public static string login_mfa_contact_us {
            get {
                return ResourceManager.GetString("login_mfa_contact_us", resourceCulture);
            }
        }
        
        public static string login_new {
            get {
                return ResourceManager.GetString("login_new", resourceCulture);
            }
        }
        
        public static string login_password {
            get {
                return ResourceManager.GetString("login_password", resourceCulture);
            }
        }
        
        public static string login_signup {
            get {
                return ResourceManager.GetString("login_signup", resourceCulture);
            }
        }
        
        public static string login_twofactor {
            get {
                return ResourceManager.GetString("login_twofactor", resourceCulture);
            }
        }
        
        public static string login_verify {
            get {
                return ResourceManager.GetString("login_verify", resourceCulture);
            }
        }
        
        public static string new_access {
            get {
                return ResourceManager.GetString("new_access", resourceCulture);
            }
        }
        
        public static string new_access_anyone {
            get {
                return ResourceManager.GetString("new_access_anyone", resourceCulture);
            }
        }
        
        public static string new_access_grants {
            get {
                return ResourceManager.GetString("new_access_grants", resourceCulture);
            }
        }
        
        public static string new_access_grants_inherited {
            get {
                return ResourceManager.GetString("new_access_grants_inherited", resourceCulture);
            }
        }
        
        public static string new_access_grants_invite {
            get {
                return ResourceManager.GetString("new_access_grants_invite", resourceCulture);
            }
        }
        
        public static string new_access_password {
            get {
                return ResourceManager.GetString("new_access_password", resourceCulture);
            }
        }
        
        public static string new_access_password_inherited {
            get {
                return ResourceManager.GetString("new_access_password_inherited", resourceCulture);
            }
        }
        
        public static string new_access_password_password {
            get {
                return ResourceManager.GetString("new_access_password_password", resourceCulture);
            }
        }
        
        public static string new_access_password_password_hint {
            get {
                return ResourceManager.GetString("new_access_password_password_hint", resourceCulture);
            }
        }
        
        public static string new_access_tooltip {
            get {
                return ResourceManager.GetString("new_access_tooltip", resourceCulture);
            }
        }
        
        public static string new_create {
            get {
                return ResourceManager.GetString("new_create", resourceCulture);
            }
        }
        
        public static string new_description_hint {
            get {
                return ResourceManager.GetString("new_description_hint", resourceCulture);
            }
        }
        
        public static string new_folder_name_hint {
            get {
                return ResourceManager.GetString("new_folder_name_hint", resourceCulture);
            }
        }
        
        public static string new_folder_title {
            get {
                return ResourceManager.GetString("new_folder_title", resourceCulture);
            }
        }
        
        public static string new_keywords_hint {
            get {
                return ResourceManager.GetString("new_keywords_hint", resourceCulture);
            }
        }
        
        public static string new_name_hint {
            get {
                return ResourceManager.GetString("new_name_hint", resourceCulture);
            }
        }
        
        public static string new_title {
            get {
                return ResourceManager.GetString("new_title", resourceCulture);
            }
        }
        
        public static string new_visibility {
            get {
                return ResourceManager.GetString("new_visibility", resourceCulture);
            }
        }
        
        public static string new_visibility_private {
            get {
                return ResourceManager.GetString("new_visibility_private", resourceCulture);
            }
        }
        
        public static string new_visibility_public {
            get {
                return ResourceManager.GetString("new_visibility_public", resourceCulture);
            }
        }
        
        public static string new_visibility_tooltip1 {
            get {
                return ResourceManager.GetString("new_visibility_tooltip1", resourceCulture);
            }
        }
        
        public static string new_visibility_tooltip2 {
            get {
                return ResourceManager.GetString("new_visibility_tooltip2", resourceCulture);
            }
        }
        
        public static string new_visibility_tooltip3 {
            get {
                return ResourceManager.GetString("new_visibility_tooltip3", resourceCulture);
            }
        }
        
        public static string new_visibility_unlisted {
            get {
                return ResourceManager.GetString("new_visibility_unlisted", resourceCulture);
            }
        }
        
        public static string notification_menu_exit {
            get {
                return ResourceManager.GetString("notification_menu_exit", resourceCulture);
            }
        }
        
        public static string notification_menu_open {
            get {
                return ResourceManager.GetString("notification_menu_open", resourceCulture);
            }
        }
        
        public static string notification_tray_tooltip_text {
            get {
                return ResourceManager.GetString("notification_tray_tooltip_text", resourceCulture);
            }
        }
        
        public static string notification_tray_tooltip_title {
            get {
                return ResourceManager.GetString("notification_tray_tooltip_title", resourceCulture);
            }
        }
        
        public static string open_all {
            get {
                return ResourceManager.GetString("open_all", resourceCulture);
            }
        }
        
        public static string open_imageandvideo {
            get {
                return ResourceManager.GetString("open_imageandvideo", resourceCulture);
            }
        }
        
        public static string open_images {
            get {
                return ResourceManager.GetString("open_images", resourceCulture);
            }
        }
        
        public static string open_videos {
            get {
                return ResourceManager.GetString("open_videos", resourceCulture);
            }
        }
        
        public static string privacy_private {
            get {
                return ResourceManager.GetString("privacy_private", resourceCulture);
            }
        }
        
        public static string privacy_public {
            get {
                return ResourceManager.GetString("privacy_public", resourceCulture);
            }
        }
        
        public static string privacy_unlisted {
            get {
                return ResourceManager.GetString("privacy_unlisted", resourceCulture);
            }
        }
        
        public static string prompt_cancel {
            get {
                return ResourceManager.GetString("prompt_cancel", resourceCulture);
            }
        }
        
        public static string prompt_cancel_gallery {
            get {
                return ResourceManager.GetString("prompt_cancel_gallery", resourceCulture);
            }
        }
        
        public static string prompt_close {
            get {
                return ResourceManager.GetString("prompt_close", resourceCulture);
            }
        }
        
        public static string prompt_logout {
            get {
                return ResourceManager.GetString("prompt_logout", resourceCulture);
            }
        }
        
        public static string prompt_logout_pending {
            get {
                return ResourceManager.GetString("prompt_logout_pending", resourceCulture);
            }
        }
        
        public static string queue_about {
            get {
                return ResourceManager.GetString("queue_about", resourceCulture);
            }
        }
        
        public static string queue_album_uploaded {
            get {
                return ResourceManager.GetString("queue_album_uploaded", resourceCulture);
            }
        }
        
        public static string queue_back {
            get {
                return ResourceManager.GetString("queue_back", resourceCulture);
            }
        }
        
        public static string queue_browse {
            get {
                return ResourceManager.GetString("queue_browse", resourceCulture);
            }
        }
        
        public static string queue_cancel {
            get {
                return ResourceManager.GetString("queue_cancel", resourceCulture);
            }
        }
        
        public static string queue_cancel_albums {
            get {
                return ResourceManager.GetString("queue_cancel_albums", resourceCulture);
            }
        }
        
        public static string queue_clear {
            get {
                return ResourceManager.GetString("queue_clear", resourceCulture);
            }
        }
        
        public static string queue_completed {
            get {
                return ResourceManager.GetString("queue_completed", resourceCulture);
            }
        }
        
        public static string queue_completed_albums {
            get {
                return ResourceManager.GetString("queue_completed_albums", resourceCulture);
            }
        }
        
        public static string queue_dismiss {
            get {
                return ResourceManager.GetString("queue_dismiss", resourceCulture);
            }
        }
        
        public static string queue_dismiss_duplicates {
            get {
                return ResourceManager.GetString("queue_dismiss_duplicates", resourceCulture);
            }
        }
        
        public static string queue_dismiss_errors {
            get {
                return ResourceManager.GetString("queue_dismiss_errors", resourceCulture);
            }
        }
        
        public static string queue_dragdrop {
            get {
                return ResourceManager.GetString("queue_dragdrop", resourceCulture);
            }
        }
        
        public static string queue_duplicate_files {
            get {
                return ResourceManager.GetString("queue_duplicate_files", resourceCulture);
            }
        }
        
        public static string queue_duplicate_upload_hint {
            get {
                return ResourceManager.GetString("queue_duplicate_upload_hint", resourceCulture);
            }
        }
        
        public static string queue_duplicates_detected {
            get {
                return ResourceManager.GetString("queue_duplicates_detected", resourceCulture);
            }
        }
        
        public static string queue_error_files {
            get {
                return ResourceManager.GetString("queue_error_files", resourceCulture);
            }
        }
        
        public static string queue_errors_detected {
            get {
                return ResourceManager.GetString("queue_errors_detected", resourceCulture);
            }
        }
        
        public static string queue_exit {
            get {
                return ResourceManager.GetString("queue_exit", resourceCulture);
            }
        }
        
        public static string queue_help {
            get {
                return ResourceManager.GetString("queue_help", resourceCulture);
            }
        }
        
        public static string queue_homepage {
            get {
                return ResourceManager.GetString("queue_homepage", resourceCulture);
            }
        }
        
        public static string queue_login {
            get {
                return ResourceManager.GetString("queue_login", resourceCulture);
            }
        }
        
        public static string queue_logout {
            get {
                return ResourceManager.GetString("queue_logout", resourceCulture);
            }
        }
        
        public static string queue_pause {
            get {
                return ResourceManager.GetString("queue_pause", resourceCulture);
            }
        }
        
        public static string queue_pause_albums {
            get {
                return ResourceManager.GetString("queue_pause_albums", resourceCulture);
            }
        }
        
        public static string queue_resume {
            get {
                return ResourceManager.GetString("queue_resume", resourceCulture);
            }
        }
        
        public static string queue_resume_albums {
            get {
                return ResourceManager.GetString("queue_resume_albums", resourceCulture);
            }
        }
        
        public static string queue_settings {
            get {
                return ResourceManager.GetString("queue_settings", resourceCulture);
            }
        }
        
        public static string queue_upload {
            get {
                return ResourceManager.GetString("queue_upload", resourceCulture);
            }
        }
        
        public static string queue_upload_all {
            get {
                return ResourceManager.GetString("queue_upload_all", resourceCulture);
            }
        }
        
        public static string queue_uploaded {
            get {
                return ResourceManager.GetString("queue_uploaded", resourceCulture);
            }
        }
        
        public static string queue_uploading {
            get {
                return ResourceManager.GetString("queue_uploading", resourceCulture);
            }
        }
        
        public static string queue_viewgallery {
            get {
                return ResourceManager.GetString("queue_viewgallery", resourceCulture);
            }
        }
        
        public static string queue_xofy {
            get {
                return ResourceManager.GetString("queue_xofy", resourceCulture);
            }
        }
        
        public static string select_create_button {
            get {
                return ResourceManager.GetString("select_create_button", resourceCulture);
            }
        }
        
        public static string select_create_folder_button {
            get {
                return ResourceManager.GetString("select_create_folder_button", resourceCulture);
            }
        }
        
        public static string select_create_gallery_button {
            get {
                return ResourceManager.GetString("select_create_gallery_button", resourceCulture);
            }
        }
        
        public static string select_empty_list {
            get {
                return ResourceManager.GetString("select_empty_list", resourceCulture);
            }
        }
        
        public static string select_folder_title {
            get {
                return ResourceManager.GetString("select_folder_title", resourceCulture);
            }
        }
        
        public static string select_title {
            get {
                return ResourceManager.GetString("select_title", resourceCulture);
            }
        }
        
        public static string settings {
            get {
                return ResourceManager.GetString("settings", resourceCulture);
            }
        }
        
        public static string settings_am {
            get {
                return ResourceManager.GetString("settings_am", resourceCulture);
            }
        }
        
        public static string settings_duplicates {
            get {
                return ResourceManager.GetString("settings_duplicates", resourceCulture);
            }
        }
        
        public static string settings_duplicates_allow {
            get {
                return ResourceManager.GetString("settings_duplicates_allow", resourceCulture);
            }
        }
        
        public static string settings_duplicates_replace {
            get {
                return ResourceManager.GetString("settings_duplicates_replace", resourceCulture);
            }
        }
        
        public static string settings_duplicates_skip {
            get {
                return ResourceManager.GetString("settings_duplicates_skip", resourceCulture);
            }
        }
        
        public static string settings_end {
            get {
                return ResourceManager.GetString("settings_end", resourceCulture);
            }
        }
        
        public static string settings_folder {
            get {
                return ResourceManager.GetString("settings_folder", resourceCulture);
            }
        }
        
        public static string settings_pm {
            get {
                return ResourceManager.GetString("settings_pm", resourceCulture);
            }
        }
        
        public static string settings_raw {
            get {
                return ResourceManager.GetString("settings_raw", resourceCulture);
            }
        }
        
        public static string settings_start {
            get {
                return ResourceManager.GetString("settings_start", resourceCulture);
            }
        }
        
        public static string settings_timelimit {
            get {
                return ResourceManager.GetString("settings_timelimit", resourceCulture);
            }
        }
        
        public static string settings_uploadbandwidth {
            get {
                return ResourceManager.GetString("settings_uploadbandwidth", resourceCulture);
            }
        }
        
        public static string settings_uploadbandwidth_limit {
            get {
                return ResourceManager.GetString("settings_uploadbandwidth_limit", resourceCulture);
            }
        }
        
        public static string settings_uploadbandwidth_limit_unit {
            get {
                return ResourceManager.GetString("settings_uploadbandwidth_limit_unit", resourceCulture);
            }
        }
        
        public static string settings_uploadbandwidth_nolimit {
            get {
                return ResourceManager.GetString("settings_uploadbandwidth_nolimit", resourceCulture);
            }
        }
        
        public static string taskbar_not_logged_in {
            get {
                return ResourceManager.GetString("taskbar_not_logged_in", resourceCulture);
            }
        }
        
        public static string update_default_description {
            get {
                return ResourceManager.GetString("update_default_description", resourceCulture);
            }
        }
        
        public static string update_default_title {
            get {
                return ResourceManager.GetString("update_default_title", resourceCulture);
            }
        }
        
        public static string update_later {
            get {
                return ResourceManager.GetString("update_later", resourceCulture);
            }
        }
        
        public static string update_now {
            get {
                return ResourceManager.GetString("update_now", resourceCulture);
            }
        }
        
        public static string upload_error_internal {
            get {
                return ResourceManager.GetString("upload_error_internal", resourceCulture);
            }
        }
        
        public static string upload_error_mobile {
            get {
                return ResourceManager.GetString("upload_error_mobile", resourceCulture);
            }
        }
        
        public static string upload_error_nonetwork {
            get {
                return ResourceManager.GetString("upload_error_nonetwork", resourceCulture);
            }
        }
        
        public static string upload_error_schedule {
            get {
                return ResourceManager.GetString("upload_error_schedule", resourceCulture);
            }
        }
        
        public static string upload_folder_gallery_name {
            get {
                return ResourceManager.GetString("upload_folder_gallery_name", resourceCulture);
            }
        }
        
        public static string upload_Picker_title {
            get {
                return ResourceManager.GetString("upload_Picker_title", resourceCulture);
            }
        }
        
        public static string welcome_description_header {
            get {
                return ResourceManager.GetString("welcome_description_header", resourceCulture);
            }
        }
        
        public static string welcome_description_text {
            get {
                return ResourceManager.GetString("welcome_description_text", resourceCulture);
            }
        }
        
        public static string welcome_description_title {
            get {
                return ResourceManager.GetString("welcome_description_title", resourceCulture);
            }
        }
        
        public static string welcome_ok_button {
            get {
                return ResourceManager.GetString("welcome_ok_button", resourceCulture);
            }
        }
        
        public static string welcome_title {
            get {
                return ResourceManager.GetString("welcome_title", resourceCulture);
            }
        }
    }
}
