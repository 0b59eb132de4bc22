namespace Evratra.Secretary.UTMod
{
    /// <summary>
    /// The uses of the program's functions that UsageTracker records, by the part of the window they belong to.
    /// </summary>
    public enum LSStats
    {
        mainFCCBlue, mainFCCOrange, mainTrial,
        paneAdjustSplitterFunctionsInview, paneAdjustSplitterOrgBrowse, paneAdjustSplitterSearchOrg,
        paneContractBrowse, paneContractInView, paneContractOrg, paneContractSearch, paneExpandBrowse, paneExpandInView,
        paneExpandOrg, paneExpandSearch,
        browseBack, browseForward, browseItemsLeftContext, browseItemsLeftSelect, browseItemsPathRightSelect,
        browseItemsRightContext, browseItemsRightOpen, browseItemsRightOpenIcon, browseItemsRightSelect, browseRedo,
        browseUndo, browseWhere,
        inviewAddToGroup, inviewBack, inviewBin, inviewBinRestore, inviewDetailsBlue, inviewDetailsOrange,
        inviewFindText, inviewFindTextDown, inviewFindTextUp, inviewForward, inviewTabsAdd, inviewTabsClose,
        inviewTabsDrag, inviewTabsDrop, inviewTabsSelect, inviewWhere, inviewWorkOrg, inviewYellow,
        fccSearchAddSelectedItem, fccSearchAddToGroups, fccSearchCopy, fccSearchFileLocation, fccSearchImportant,
        fccSearchInSight, fccSearchInteresting, fccSearchOpen, fccSearchOpenInFolder, fccSearchOpenMail,
        fccSearchOpenMailInFolder, fccSearchOrganiserPlaces, fccSearchProperties, fccSearchSaveSelectedItems,
        fccOrgAddGroupItems, fccOrgAddSelectedItem, fccOrgAddToGroups, fccOrgCopy, fccOrgCreateNewGroup, fccOrgCut,
        fccOrgEditName, fccOrgFileLocation, fccOrgImportant, fccOrgInSight, fccOrgInteresting, fccOrgOpen,
        fccOrgOpenInFolder, fccOrgOpenMail, fccOrgOpenMailInFolder, fccOrgOrganiserPlaces, fccOrgPaste,
        fccOrgProperties, fccOrgRemove,
        fccBrowseAddSelectedItem, fccBrowseAddToGroups, fccBrowseCopy, fccBrowseCut, fccBrowseDeleteFromExplorer,
        fccBrowseImportant, fccBrowseInSight, fccBrowseInteresting, fccBrowseOpen, fccBrowseOpenInFolder,
        fccBrowseOrganiserPlaces, fccBrowsePaste, fccBrowseProperties, fccBrowseRename,
        orgBack, orgForward, orgItemsLeftViewGroup, orgItemsLeftViewImportant, orgItemsLeftViewInSight,
        orgItemsLeftViewInteresting, orgItemsPathRightSelect, orgItemsRightOpen, orgItemsRightSelect,
        searchAddToGroup, searchBack, searchColumnSortA, searchColumnSortB, searchColumnSortC, searchCommandEntryAdd,
        searchCommandEntryExclude, searchCommandEntryInclude, searchCommandEntryRemove, searchCommandEntryRename,
        searchCommandEntrySetClear, searchFilterDetailsClear, searchFilterDetailsDateend,
        searchFilterDetailsDatelist, searchFilterDetailsDatestart, searchFilterDetailsFilename,
        searchFilterDetailsFilesize, searchFilterDetailsFiletype, searchFilterDetailsFoldername,
        searchFilterDetailsFrom, searchFilterDetailsSubject, searchFilterDetailsTo, searchFilterTypeAll, searchFilterTypeDocuments,
        searchFilterTypeEmails, searchFilterTypeMusic, searchFilterTypePictures, searchFilterTypeUnclassified,
        searchFilterTypeVideos, searchForward, searchItemsContext, searchItemsOpen, searchItemsSelect
    }
}
