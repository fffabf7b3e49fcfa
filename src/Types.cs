// Types that the native declarations of Module1 take. No code reads or writes a field of them, so
// they have none.

internal struct td_cv_app_id { }

internal struct td_cv_user_id { }

internal struct td_cv_obj_value_passphrase { }

internal struct td_cv_version { }

internal struct td_cv_diag_cmd_grp_status { }

internal struct td_cv_diag_cmd_ind_status { }
