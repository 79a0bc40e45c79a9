#pragma once

#include <cmath>
#include <cstdio>
