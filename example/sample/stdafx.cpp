// Builds the precompiled header.
#include "stdafx.h"
