/// <summary>
/// The heroes, valued as their hero ids. 0 to 5 are the base heroes (0 base_mukaki and 1 base_makari
/// are the two god cards), then six per expansion, in the order of Resource_Master's file table.
/// </summary>
public static class MainMenuHeroScoll
{
    public enum Heroes
    {
        base_mukaki, base_makari, base_herclaus, base_cerkles, base_krokos, base_zermes,
        EXI_kyros, EXI_drusus, EXI_varius, EXI_regulus, EXI_timaios, EXI_sulpicius,
        EXII_gaios, EXII_nikos, EXII_alkaios, EXII_caelius, EXII_lysander, EXII_aristotle,
        EXIII_alexios, EXIII_amicus, EXIII_cassius, EXIII_cato, EXIII_monitor, EXIII_neferu,
        EXIV_akro, EXIV_linhu, EXIV_veeph, EXIV_bramir, EXIV_likulau, EXIV_yanshuchi,
    }
}
